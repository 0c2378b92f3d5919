/*
 * Joins an emergency assist to a severity by their Guids. Each pairing is its own Guid-keyed,
 * sync-tracked row, so several severity rows may point at one assist.
 */
using System;
using Torretec.Common;
using PropertyChanged;
using Torretec.Interfaces;
using static System.DateTimeOffset;

namespace CYVOVAN.Core.Models.Mobile {
	[AddINotifyPropertyChangedInterface]
	public class EmergencyAssistSeverity : IGuidPrimaryKey, ISyncTable {
		[SQLite.PrimaryKey]
		public Guid Id { get; set; }
		public byte Status { get; set; }
		public DateTime Datestamp { get; set; }
		public Guid ChangedById { get; set; }
		public Guid EmergencyAssistId { get; set; }
		public Guid SeverityId { get; set; }
		public bool ServerCreated { get; set; }

		public EmergencyAssistSeverity() { }
	}
}
