/*
 * Defines a party type row for sqlite-net with a Guid key, a name, a ChangedBy Guid, a timestamp,
 * a status byte and a ServerCreated flag.
 */
using System;
using System.Threading.Tasks;using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;


namespace CYVOVAN.Core.Models.Mobile
{
    /// <summary>
    /// IGuidPrimaryKey is written with its full namespace, though the Torretec.Interfaces using
    /// directive would also resolve it.
    /// </summary>
    public class PartyType : Torretec.Interfaces.IGuidPrimaryKey, ISyncTable
    {
        public PartyType()
        {


        }

        [PrimaryKey]
        public Guid Id { get; set; }
        public Guid ChangedBy { get; set; }
        public DateTime Datestamp { get; set; }
        public byte Status { get; set; }
        public string Name { get; set; }

        public bool ServerCreated { get; set; }

    }
}
