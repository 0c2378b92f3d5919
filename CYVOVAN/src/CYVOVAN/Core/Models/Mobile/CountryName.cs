/*
 * Holds one country with its code and French name. It is keyed by an int Id and implements only
 * ISyncTable, unlike the Guid-keyed tables.
 */
using Torretec.Interfaces;
using SQLite;

namespace CYVOVAN.Core.Models.Mobile
{
    public class CountryName : ISyncTable
    {
        public CountryName()
        {
        }

        [PrimaryKey]
        public int Id { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }

        public string FrenchName { get; set; }

        public bool ServerCreated { get; set; }
    }
}
