using System;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// A document of a project setting (api/Project/Settings/Documents/{id}).
    /// </summary>
    public class ProjectSettingDocument : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public bool ServerCreated { get; set; }
    }
}
