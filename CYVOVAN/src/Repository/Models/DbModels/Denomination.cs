/*
 * Stored as a SQLite row keyed by Id holding a named entry and its integer ordering.
 */
using Torretec.Interfaces;
using SQLite;
using System;

namespace Repository.Models.DbModels
{
    public class Denomination : ISyncTable, IGuidPrimaryKey
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        public string Name { get; set; }

        public int Sequence { get; set; }

        public bool ServerCreated { get; set; }
    }
}
