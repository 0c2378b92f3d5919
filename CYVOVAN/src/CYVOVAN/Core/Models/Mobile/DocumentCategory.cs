/*
 * Stores a named document category as a Guid-keyed SQLite row with status, date stamp, changer id
 * and a server-created flag, and raises property change notifications.
 */
using System;
using Torretec.Common;
using PropertyChanged;
using Torretec.Interfaces;
using static System.DateTimeOffset;

namespace CYVOVAN.Core.Models.Mobile {
	[AddINotifyPropertyChangedInterface]
	public class DocumentCategory : IGuidPrimaryKey, ISyncTable {
		[SQLite.PrimaryKey]
		public Guid Id { get; set; }
		public string Name { get; set; }
		public byte Status { get; set; }
		public DateTime Datestamp { get; set; }
		public Guid ChangedById { get; set; }
		public bool ServerCreated { get; set; }

		public DocumentCategory() { }
	}
}
