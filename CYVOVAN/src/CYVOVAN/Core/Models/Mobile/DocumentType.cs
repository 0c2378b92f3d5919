/*
 * Stores a named document type with its extension in Ext, as a Guid-keyed SQLite row with status,
 * date stamp, a server-created flag and change notification.
 */
using System;
using Torretec.Common;
using PropertyChanged;
using Torretec.Interfaces;
using static System.DateTimeOffset;

namespace CYVOVAN.Core.Models.Mobile {
	[AddINotifyPropertyChangedInterface]
	public class DocumentType : IGuidPrimaryKey, ISyncTable {
		[SQLite.PrimaryKey]
		public Guid Id { get; set; }
		public string Name { get; set; }
		public string Ext { get; set; }
		public byte Status { get; set; }
		public DateTime DateStamp { get; set; }
		public bool ServerCreated { get; set; }

		public DocumentType() { }
	}
}
