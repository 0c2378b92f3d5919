using System;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// Synced setting of a screen element (ElementId) for a consultation type.
    /// </summary>
    public class ElementSetting : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public Guid ElementId { get; set; }

        public bool ServerCreated { get; set; }
    }
}
