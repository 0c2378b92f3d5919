/*
 * Describes a push message as an action type plus an optional affected id.
 */
using System;
namespace Repository.Models.ViewModels
{
    public class VMPushNotiMessage
    {
        public Guid? AffectedId { get; set; }
        public string ActionType { get; set; }
    }
}
