using System;
using SQLite;
using Torretec.Interfaces;

namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// A medico person of the selected practice.
    /// </summary>
    public class MedicoPerson : IGuidPrimaryKey, ISyncTable
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public bool ServerCreated { get; set; }
    }
}
