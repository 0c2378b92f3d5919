/*
 * Defines an immunisation row for sqlite-net with a Guid key, a name, a description, a status
 * byte, a timestamp and a ServerCreated flag.
 */
using System;
using Torretec.Interfaces;
using SQLite;

namespace CYVOVAN.Core.Models.Mobile
{
    public class Immunisation : IGuidPrimaryKey, ISyncTable
    {
        public Immunisation()
        {
        }


        [PrimaryKey]
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        public byte Status { get; set; }
        public DateTime DateStamp { get; set; }
        public bool ServerCreated { get; set; }
    }
}
