/*
 * Holds one workflow step as a SQLite row keyed by an int rather than a Guid, implementing
 * ISyncTable only, and carries named workflow id constants for the consultation status screen.
 */
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class Workflow : Torretec.Interfaces.ISyncTable
    {
        /// <summary>
        /// Primary key and should be unique for the entity
        /// </summary>
        [SQLite.PrimaryKey]
        public int Id { get; set; }

        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        public string Name { get; set; }
        public bool? IsActiveStatus { get; set; }

        public bool ServerCreated { get; set; }

        public string Message { get; set; }
        /// <summary>
        /// Nullable, so the setting may be unset as well as true or false.
        /// </summary>
        public bool? AllRequiredFieldsCapturedBeforeExecute { get; set; }

        /// <summary>
        /// Workflow ids of the consultation status screen; the shared ones equal Repository.WorkFlows.
        /// </summary>
        public const int VCCompleted = (int)Repository.WorkFlows.CompletedVideo;
        public const int InPersonConsulCompleted = (int)Repository.WorkFlows.Completed;
        public const int Cancelled = (int)Repository.WorkFlows.Cancelled;
        public const int PractitionerAccepted = (int)Repository.WorkFlows.AcceptedVC;
        public const int VCStarted = (int)Repository.WorkFlows.StartedVC;
        /// <summary>
        /// These three are literals, not enum values, so they stay put if Repository.WorkFlows
        /// changes; an enum member given 24, 25 or 26 would share the number with one of them.
        /// </summary>
        public const int Booked = 24;
        public const int Awaitingtype = 25;
        public const int AwaitingPractitionerAvailToStart = 26;
    }
}
