using System;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// Synced link of a project to a medicine category.
    /// </summary>
    public class ProjectCategory : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public Guid? ProjectId { get; set; }

        public Guid CategoryId { get; set; }

        public bool ServerCreated { get; set; }
    }
}
