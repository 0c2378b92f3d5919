using System;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// A configuration row of a settings section (api/config/ipad/{section}).
    /// </summary>
    public class TorretecConfig : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public bool ServerCreated { get; set; }
    }
}
