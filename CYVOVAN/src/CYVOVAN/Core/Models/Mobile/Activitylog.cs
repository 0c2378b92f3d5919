using System;
using SQLite;
using Torretec.Interfaces;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// A logged activity; Complete and Datecomplete are set when it is submitted.
    /// </summary>
    public class Activitylog : IGuidPrimaryKey, ISyncTable
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public int ActivitylogTypeId { get; set; }
        public bool Complete { get; set; }
        public DateTime? Datecomplete { get; set; }
        public string NotActiveReason { get; set; }
        public bool ServerCreated { get; set; }
    }
}
