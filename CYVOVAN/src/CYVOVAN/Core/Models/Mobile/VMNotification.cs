/*
 * Stores one notification as a SQLite row keyed by a Guid, with a title, a body, a JSON payload
 * and flags for a push notification and a phone data trigger.
 */
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class VMNotification : Torretec.Interfaces.IGuidPrimaryKey, Torretec.Interfaces.ISyncTable
    {
        /// <summary>
        /// Primary key and should be unique for the entity
        /// </summary>
        [SQLite.PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public Guid ChangedById { get; set; }
        /// <summary>
        /// Nullable bools, so each flag is true, false or unset.
        /// </summary>
        public bool? PhoneDataTrigger { get; set; }
        public bool? PushNotification { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        /// <summary>
        /// Held as a raw string; nothing in this class parses or checks it.
        /// </summary>
        public string JSON { get; set; }

        public bool ServerCreated { get; set; }

    }
}
