/*
 * Holds one configuration record for the mobile app. It is a Guid-keyed row with password
 * settings, landing page, theme and skin, plus nested lists of organisations, projects, excluded
 * objects and role questionnaire groups.
 */
using System;
using Torretec.Common;
using Torretec.Interfaces;
using System.Collections.Generic;

namespace CYVOVAN.Core.Models.Mobile {
	public class Config : IGuidPrimaryKey {
		[SQLite.PrimaryKey]
		public Guid Id { get; set; }
		public bool HasLocalPasswordSet { get; set; }
		public string DefaultLandingPage { get; set; }
		/// <summary>
		/// Nullable, so a missing expiry setting stays distinct from zero days.
		/// </summary>
		public int? PasswordExpiryDays { get; set; }
		public List<Organisation> Organisations { get; set; }
		public bool? IsSuperAdmin { get; set; }
		public string ThemeName { get; set; }
		public string SkinName { get; set; }
		public Guid AppId { get; set; }
		public string AppName { get; set; }
		public List<App> Projects { get; set; }
		public List<ExcludedObjectModel> ExcludedObjects { get; set; }
		public List<RoleQuestionnaireGroup> RoleQuestionnaireGroups { get; set; }
	}
}
