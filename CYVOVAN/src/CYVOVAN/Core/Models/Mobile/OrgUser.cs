using System;
using SQLite;
using Torretec.Interfaces;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// The signed-in user as an organisation user; its Id owns the user's practice links and track records.
    /// </summary>
    public class OrgUser : IGuidPrimaryKey, ISyncTable
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public bool ServerCreated { get; set; }
    }
}
