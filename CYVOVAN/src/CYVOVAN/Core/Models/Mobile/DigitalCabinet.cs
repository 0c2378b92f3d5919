/*
 * Stores one SQLite row that links a document to a referenced record, and gets property change
 * notification woven in. It reaches its DigitalCabinetDocument one-to-one through
 * DigitalCabinetDocumentId. Computed properties format the date stamp for display and shorten
 * document names.
 */
using System;
using PropertyChanged;
using Torretec.Interfaces;
using SQLiteNetExtensions.Attributes;

namespace CYVOVAN.Core.Models.Mobile {
	[AddINotifyPropertyChangedInterface]
	public class DigitalCabinet : IGuidPrimaryKey, ISyncTable {
		[SQLite.PrimaryKey]
		public Guid Id { get; set; }
		[SQLite.Indexed]
		public Guid DigitalCabinetDocumentId { get; set; }
		public Guid? ParentDigitalCabinetId { get; set; }
		public string ReferenceTableName { get; set; }
		[SQLite.Indexed]
		public Guid ReferenceId { get; set; }
		public byte Status { get; set; }
		public DateTime DateStamp { get; set; }
		public string Description { get; set; }
		public string DocumentName { get; set; }
		public string Context { get; set; }
		public bool ServerCreated { get; set; }

		/// <summary>
		/// CascadeOperation.All makes SQLite-Net Extensions carry the attached document along when
		/// this row is read, inserted or deleted with children.
		/// </summary>
		[OneToOne(nameof(DigitalCabinet.DigitalCabinetDocumentId), CascadeOperations = CascadeOperation.All)]
		public DigitalCabinetDocument DigitalCabinetDocument { get; set; }

		public DigitalCabinet() { }

		public string FriendlyDatestamp => this.DateStamp.ToString("dd MMM yyyy HH:mm");
		public bool HasDocument => this.DigitalCabinetDocument != null;
		public string FriendlyDocumentName {
			get {
				if (string.IsNullOrEmpty(this.DocumentName))
					return "";
				else {
					// A Guid prefix before the first dot is swapped for the stamp's time. For
					// example, "3f2504e0-4f89-11d3-9a0c-0305e82c3301.jpg" stamped 14:05:09 becomes
					// "14:05:09.jpg". Names with no dot, or with a prefix that is not a Guid, come
					// back unchanged.
					if (this.DocumentName.Contains(".")) {
						if (Guid.TryParse(this.DocumentName.Substring(0, this.DocumentName.IndexOf(".")), out Guid importId))
							return this.DocumentName.Replace(this.DocumentName.Substring(0, this.DocumentName.IndexOf(".")), this.DateStamp.ToString("HH:mm:ss"));
					}
					return this.DocumentName;
				}
			}
		}
	}
}
