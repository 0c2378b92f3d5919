/*
 * Stores one message posted to a consultation's thread, with the author in ChangedById. PickerItem
 * is a Telerik ConversationalUI type that SQLite ignores, so it is null after the row is read
 * back.
 */
using Torretec.Interfaces;
using Telerik.XamarinForms.ConversationalUI;
using System;

namespace CYVOVAN.Core.Models.Mobile
{
    public class ConsultationThread : IGuidPrimaryKey, ISyncTable
    {
        public ConsultationThread()
        {
        }

        [SQLite.PrimaryKey]
        public Guid Id { get; set; }
        public byte Status { get; set; }
        public DateTime Datestamp { get; set; }
        public Guid ChangedById { get; set; }
        public Guid ConsultationId { get; set; }
        public string Message { get; set; }
        public bool ServerCreated { get; set; }

        [SQLite.Ignore]
        public PickerItem PickerItem { get; set; }
    }
}
