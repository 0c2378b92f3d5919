/*
 * Each reference names a table and row id, and may nest a further reference.
 */
using System;

namespace Repository.Models.BackendModels
{
    public class DigitalCabinetReferenceDTO
   {
        public string TableName { get; set; }
        public Guid Id { get; set; }
        public DigitalCabinetReferenceDTO DigitalCabinet { get; set; }
   }
}
