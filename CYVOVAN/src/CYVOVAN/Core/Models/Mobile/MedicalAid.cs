/*
 * Defines a medical aid row for sqlite-net with a Guid key, a name, a status byte, a timestamp, a
 * ChangedBy Guid and a ServerCreated flag.
 */
using System;
using Torretec.Interfaces;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace CYVOVAN.Core.Models.Mobile
{
    public class MedicalAid : IGuidPrimaryKey, ISyncTable
    {
        public MedicalAid()
        {


        }

        [PrimaryKey]
        public Guid Id { get; set; }
        public string Name { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public Guid ChangedBy { get; set; }

        public bool ServerCreated { get; set; }

    }
}
