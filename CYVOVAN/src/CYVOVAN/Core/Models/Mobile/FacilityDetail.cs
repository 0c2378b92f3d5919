using System;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// A facility's details as downloaded from api/facilities/details, stored with its children.
    /// </summary>
    public class FacilityDetail : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }

        public bool ServerCreated { get; set; }
    }
}
