/*
 * Records an emergency assist raised for a patient: who created it, a description, and an optional
 * position. It is stored as a Guid-keyed, sync-tracked SQLite row.
 */
using System;
using Torretec.Common;
using PropertyChanged;
using Torretec.Interfaces;
using static System.DateTimeOffset;

namespace CYVOVAN.Core.Models.Mobile {
	[AddINotifyPropertyChangedInterface]
	public class EmergencyAssist : IGuidPrimaryKey, ISyncTable {
		[SQLite.PrimaryKey]
		public Guid Id { get; set; }
		public byte Status { get; set; }
		public DateTime Datestamp { get; set; }
		public Guid ChangedById { get; set; }
		public Guid PatientId { get; set; }
		public string Description { get; set; }
		public Guid CreatedByPersonId { get; set; }
		/// <summary>
		/// Lat, Long, Accuracy and OnLocation are all nullable, so a record may carry no position
		/// at all.
		/// </summary>
		public decimal? Lat { get; set; }
		public decimal? Long { get; set; }
		public bool? OnLocation { get; set; }
		public decimal? Accuracy { get; set; }
		public bool ServerCreated { get; set; }

		public EmergencyAssist() { }
	}
}
