/*
 * Declares the contract of a sync runner over queue entries of type T. Callers register type
 * mappings and visitors keyed by a type name or a custom sync type, start runs through the sync
 * methods, and listen on OnSuccessProcess and OnError. INativeSync declares a separate entry point
 * that takes the same optional list of actions.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Torretec.Interfaces
{
    /// <summary>
    /// Runs the queued sync actions against the server and lets the app hook each record type.
    /// </summary>
    public interface ISyncDataProvider<T>
    {
        bool BlockTillAppIsLoaded { get; set; }
        bool SkipBackground { get; set; }

        event EventHandler<ISuccessProcessParams> OnSuccessProcess;
        event EventHandler<object> OnError;

        Task<bool> SyncData(List<T> syncActions = null);
        Task<bool> SyncDataFromService(List<T> syncActions = null);
        /// <summary>
        /// The ids are nullable Guids, like ISyncAction.AffectedId.
        /// </summary>
        Task<bool> SyncDataByAffectedIdOrGroupingId(List<Guid?> ids);
        Task DoSyncAction(T syncAction);
        Task<bool> ExecuteSync(bool triggerNotifications = true, bool log = false);
        void ClearProgress();
        void OnDestroy();

        void RegisterTypeMappings(Dictionary<string, Type> typeMappings);
        void RegisterDownloadVisitor(string typeName, Func<object, Task<object>> visitor);
        void RegisterUploadVisitor(string typeName, Func<object, Task<object>> visitor);
        /// <summary>
        /// Unlike the other upload visitors, this one receives the record typed as ISyncTable and
        /// returns a string.
        /// </summary>
        void RegisterCustomUrlUploadVisitor(string typeName, Func<ISyncTable, Task<string>> visitor);
        /// <summary>
        /// Custom sync visitors take the queue entry itself and return its outcome as
        /// ISyncActionWithData.
        /// </summary>
        void RegisterCustomSyncUploadVisitor(string customSyncType, Func<T, Task<ISyncActionWithData>> visitor);
        void RegisterCustomSyncDownloadVisitor(string customSyncType, Func<T, Task<ISyncActionWithData>> visitor);
        void RegisterActionDownloadCompleteVisitor(string typeName, Func<object, Task<bool>> visitor);
    }

    /// <summary>
    /// The platform's background service that runs the sync outside the page flow.
    /// </summary>
    public interface INativeSync<T>
    {
        Task<bool> ExecuteService(List<T> syncActions = null);
    }
}
