/*
 * Plain holder for a named diagram's principal and diagram ids, an optional version and a
 * definition string, with no SQLite attributes.
 */
using System;

namespace Repository.Models.DbModels
{
    public class Sysdiagram
    {
        public string Name { get; set; }
        public int Principal_Id { get; set; }
        public int Diagram_Id { get; set; }
        public int? Version { get; set; }
        public string Definition { get; set; }
    }
}
