using System;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// A project setting of a mobile page (api/project/{id}/settings/{element}/internal).
    /// </summary>
    public class ProjectSetting : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        /// <summary>
        /// Set on every setting stored from the download.
        /// </summary>
        public bool D { get; set; }

        public bool ServerCreated { get; set; }
    }
}
