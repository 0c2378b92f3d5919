/*
 * Carries a message action's kind, its Guid or int target id, type name, route and extra data as
 * settable properties.
 */
using System;

namespace Torretec.Common.Sync
{
	public class VMMessageAction
	{
		public MessageActionType MessageActionType { get; set; }
		public Guid? AffectedId { get; set; }
		public string Type { get; set; }
		public string Route { get; set; }
		public int? iAffectedId { get; set; }
		public Guid Id { get; set; }
		public string ExtraData { get; set; }
	}

}
