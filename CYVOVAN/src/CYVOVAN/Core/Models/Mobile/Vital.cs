/*
 * Defines one vital measure as a SQLite row keyed by a Guid: name, unit, position and optional
 * default, lower bound, upper bound and step.
 */
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class Vital : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        /// <summary>
        /// Primary key and should be unique for the entity
        /// </summary>
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string UnitOfMeasure { get; set; }

        public double? Sequence { get; set; }

        /// <summary>
        /// Each is a nullable decimal, so any may be absent; this class does not check them against
        /// one another.
        /// </summary>
        public Decimal? DefaultValue { get; set; }

        public Decimal? LowerBound { get; set; }

        public Decimal? UpperBound { get; set; }

        public Decimal? Increment { get; set; }

        public byte Status { get; set; }

        public DateTime DateStamp { get; set; }

        public bool ServerCreated { get; set; }
    }
}
