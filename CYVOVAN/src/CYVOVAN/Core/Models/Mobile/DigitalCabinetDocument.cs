/*
 * Holds a document's content as a string, a byte array and a file path, as a Guid-keyed,
 * sync-tracked row with change notification.
 */
using System;
using PropertyChanged;
using Torretec.Interfaces;

namespace CYVOVAN.Core.Models.Mobile {
	[AddINotifyPropertyChangedInterface]
	public class DigitalCabinetDocument : IGuidPrimaryKey, ISyncTable {
		[SQLite.PrimaryKey]
		public Guid Id { get; set; }
		public string DocumentName { get; set; }
		public string FileData { get; set; }
		public byte Status { get; set; }
		public DateTime DateStamp { get; set; }
		public Guid? DocumentCategoryId { get; set; }
		public byte[] Data { get; set; }
		public bool ServerCreated { get; set; }

		public string FilePath { get; set; }

		public DigitalCabinetDocument() { }

		/// <summary>
		/// Returns FilePath only when it ends in .jpg, .jpeg or .png, compared case-sensitively,
		/// and otherwise returns null. So "a.PNG", "a.pdf" and an empty path all yield null.
		/// </summary>
		public string ImageFilePath => !(string.IsNullOrEmpty(this.FilePath) || (!this.FilePath.EndsWith(".jpg") && !this.FilePath.EndsWith(".jpeg") && !this.FilePath.EndsWith(".png"))) ? this.FilePath : null;
	}
}
