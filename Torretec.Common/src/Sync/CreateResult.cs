/*
 * Carries the Guid of a newly created record back to the caller.
 */
using System;

namespace Torretec.Common.Sync
{
    public class CreateResult
    {
        public Guid Id { get; set; }

        public CreateResult()
        {
        }
    }
}
