/*
 * Keeps only the sync columns of an employer row, with property change notification and no
 * descriptive fields: a Guid key, status, date stamp, changer id and server-created flag.
 */
using System;
using Torretec.Common;
using PropertyChanged;
using Torretec.Interfaces;
using Repository.Models.BackendModels;
using static System.DateTimeOffset;

namespace CYVOVAN.Core.Models.Mobile {
	[AddINotifyPropertyChangedInterface]
	public class Employer : IGuidPrimaryKey, ISyncTable {
		[SQLite.PrimaryKey]
		public Guid Id { get; set; }
		public byte Status { get; set; }
		public DateTime Datestamp { get; set; }
		public Guid ChangedById { get; set; }
		public bool ServerCreated { get; set; }

		public Employer() { }
	}

}
