/*
 * Describes a notification action by its action type, an optional affected id and a type string.
 */
using System;

namespace DorveLor.Core.Controls.Models
{
    public class VMNotificationAction
    {
        public NotificationActionType MessageActionType { get; set; }
        public Guid? AffectedId { get; set; }
        public String Type { get; set; }
    }
}
