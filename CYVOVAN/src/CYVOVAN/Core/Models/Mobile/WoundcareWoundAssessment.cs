/*
 * A synced SQLite row keyed by a Guid, tied to one wound and one wound location by their ids.
 */
using System;
using SQLite;
using Torretec.Interfaces;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// An assessment of one wound.
    /// </summary>
    public class WoundcareWoundAssessment : IGuidPrimaryKey, ISyncTable
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public Guid WoundcareWoundId { get; set; }
        public Guid WoundcareLocationId { get; set; }
        public bool ServerCreated { get; set; }
    }
}
