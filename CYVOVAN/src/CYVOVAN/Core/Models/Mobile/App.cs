/*
 * Local SQLite row describing one app, with its base address, logos, owning organisation and
 * optional parent and owner links.
 */
using Torretec.Interfaces;
using SQLite;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class App : IGuidPrimaryKey, ISyncTable
    {
        /// <summary>
        /// The parameterless constructor lets SQLite-net build instances when it reads rows.
        /// </summary>
        public App()
        {
        }

        [PrimaryKey]
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string BaseAddress { get; set; }
        public string NameShort { get; set; }
        public string LogoSmall { get; set; }
        public string LogoLarge { get; set; }
        public string PasswordSalt { get; set; }
        public string PasswordHash { get; set; }
        public bool IsSubscribable { get; set; }
        /// <summary>
        /// ChangedBy, Datestamp and Status are non-nullable here, so a row whose values were never
        /// set stores Guid.Empty, DateTime.MinValue and 0 rather than NULL.
        /// </summary>
        public Guid ChangedBy { get; set; }
        public DateTime Datestamp { get; set; }
        public byte Status { get; set; }
        /// <summary>
        /// OwnerId and ParentId may be NULL, unlike OrganisationId.
        /// </summary>
        public Guid? OwnerId { get; set; }
        public Guid? ParentId { get; set; }
        public bool CanSharePatients { get; set; }
        public bool ServerCreated { get; set; }
        public Guid OrganisationId { get; set; }
        /// <summary>
        /// Organisation.InternalId of the owning organisation, as sent by the server.
        /// </summary>
        public int? OrganisationInternalId { get; set; }
    }
}
