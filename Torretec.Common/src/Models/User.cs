/*
 * SQLite-mapped user record whose Guid Id is the table's primary key, with contact and device
 * details.
 */
using System;
using SQLite;

namespace Torretec.Common.Models
{
    public class User
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public string Username { get; set; }
        public string DeviceId { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string DisplayName { get; set; }

    }
}
