using System;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// Links a questionnaire group to a role as a SQLite row keyed by a Guid, with CanChange as a
    /// flag stored on that pairing.
    /// </summary>
    public class QuestionnaireGroupRole : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        /// <summary>
        /// Primary key and should be unique for the entity
        /// </summary>
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public string ChangedBy { get; set; }
        public Guid QuestionnaireGroupId { get; set; }
        public Guid RoleId { get; set; }
        /// <summary>
        /// Not nullable, so every row stores an explicit true or false.
        /// </summary>
        public bool CanChange { get; set; }
        public bool ServerCreated { get; set; }
    }
}
