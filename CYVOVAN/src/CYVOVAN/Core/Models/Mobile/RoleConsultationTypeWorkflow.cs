/*
 * Links a role to a consultation type workflow as a SQLite row keyed by a Guid, with flags for
 * showing it in the worklist and executing it.
 */
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class RoleConsultationTypeWorkflow : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        /// <summary>
        /// Primary key and should be unique for the entity
        /// </summary>
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        /// <summary>
        /// Both ids are nullable, so a row may lack either side of the link.
        /// </summary>
        public Guid? RoleId { get; set; }
        public Guid? ConsultationTypeWorkflowId { get; set; }
        /// <summary>
        /// Nullable bools, so each flag can be true, false or unset.
        /// </summary>
        public bool? ShowInWorklist { get; set; }
        public bool? CanExecute { get; set; }

        public bool ServerCreated { get; set; }
    }
}
