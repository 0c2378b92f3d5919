/*
 * Links a lookup value to one parent value as its own Guid-keyed SQLite row, so a value can have
 * several parents.
 */
using CYVOVAN.Core.Models.Mobile;
using Torretec.Interfaces;
using System;
using SQLite;

namespace CYVOVAN.Core.Models.Mobile
{
    public class QuestionnaireLookupValueParents : IGuidPrimaryKey
    {
        public QuestionnaireLookupValueParents()
        {
        }

        [PrimaryKey]
        public Guid Id { get; set; }

        public Guid QuestionnaireLookupValueId { get; set; }

        public Guid QuestionnaireLookupValueParentId { get; set; }
    }
}
