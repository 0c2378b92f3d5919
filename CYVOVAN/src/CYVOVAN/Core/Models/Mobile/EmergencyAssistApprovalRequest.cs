/*
 * Links an emergency assist to an approval request by their Guids, as a sync-tracked SQLite row.
 * Granted is nullable, so it can hold true, false or no value yet.
 */
using System;
using Torretec.Common;
using PropertyChanged;
using Torretec.Interfaces;
using static System.DateTimeOffset;

namespace CYVOVAN.Core.Models.Mobile {
	[AddINotifyPropertyChangedInterface]
	public class EmergencyAssistApprovalRequest : IGuidPrimaryKey, ISyncTable {
		[SQLite.PrimaryKey]
		public Guid Id { get; set; }
		public byte Status { get; set; }
		public DateTime Datestamp { get; set; }
		public Guid ChangedById { get; set; }
		public Guid EmergencyAssistId { get; set; }
		public Guid ApprovalRequestId { get; set; }
		public bool? Granted { get; set; }
		public bool ServerCreated { get; set; }

		public EmergencyAssistApprovalRequest() { }
	}
}
