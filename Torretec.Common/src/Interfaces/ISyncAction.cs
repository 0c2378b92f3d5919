using System;

namespace Torretec.Interfaces
{
    /// <summary>
    /// One queued upload or download of a record.
    /// </summary>
    public interface ISyncAction
    {
        Guid Id { get; set; }
        byte MessageActionType { get; set; }
        Guid? AffectedId { get; set; }
        string Type { get; set; }
        DateTime? DateAdded { get; set; }
    }

    /// <summary>
    /// The result of one sync action with the data it brought.
    /// </summary>
    public interface ISyncActionWithData
    {
        ISyncAction SyncAction { get; set; }
        object Data { get; set; }
        bool Success { get; set; }
    }

    /// <summary>
    /// Passed to listeners when a sync action was processed.
    /// </summary>
    public interface ISuccessProcessParams
    {
        string Type { get; set; }
        ISyncAction SyncAction { get; set; }
    }
}
