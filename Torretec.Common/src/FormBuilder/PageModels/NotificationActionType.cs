/*
 * Byte-sized codes for the kind of change a notification reports: update 0, insert 1, delete 2.
 */
namespace Torretec.Common.FormBuilder.PageModels
{
    public enum NotificationActionType : byte
    {
        Update = 0,
        Insert = 1,
        Delete = 2,
    }
}
