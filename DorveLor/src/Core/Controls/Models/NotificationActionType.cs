/*
 * Byte-sized codes for a change kind: Update 0, Insert 1, Delete 2.
 */
namespace DorveLor.Core.Controls.Models
{
    public enum NotificationActionType : byte
    {
        Update = 0,
        Insert = 1,
        Delete = 2
    }
}
