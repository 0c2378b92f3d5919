/*
 * Local SQLite row for an employee, holding sync and audit columns plus an optional employer link,
 * with property-change notification added by the PropertyChanged attribute.
 */
using System;
using Torretec.Common;
using PropertyChanged;
using Torretec.Interfaces;
using static System.DateTimeOffset;

namespace CYVOVAN.Core.Models.Mobile {
	[AddINotifyPropertyChangedInterface]
	public class Employee : IGuidPrimaryKey, ISyncTable {
		[SQLite.PrimaryKey]
		public Guid Id { get; set; }
		public byte Status { get; set; }
		public DateTime Datestamp { get; set; }
		public Guid ChangedById { get; set; }
		/// <summary>
		/// May be null, leaving the employee with no employer link.
		/// </summary>
		public Guid? EmployerId { get; set; }
		public bool? EmailVerified { get; set; }
		public string EmployerName { get; set; }
		public bool? IsPatient { get; set; }
		public bool ServerCreated { get; set; }

		public Employee() { }
	}
}
