/*
 * Wraps the local database. Database and Master give the retried connection, and the write calls
 * take flags for queuing a sync action of the record and for starting a background sync.
 * SyncDataProvider reads and writes SyncAction rows through Database, and stores downloaded
 * records through InsertOrUpdate or InsertOrReplaceWithChildren.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Torretec.Interfaces
{
    /// <summary>
    /// The local database with its sync bookkeeping. T is the raw connection type.
    /// </summary>
    public interface IRepoService<T>
    {
        IRetrySQLiteAsyncConnection Database { get; set; }
        IRetrySQLiteAsyncConnection Master { get; }
        bool Track { get; set; }

        /// <summary>
        /// The write calls share the same optional parameters: addSync, autoBackgroundSync,
        /// customSyncType and two grouping ids. SyncDataProvider stores each downloaded record
        /// through this call with all of them left at their defaults.
        /// </summary>
        Task<bool> InsertOrUpdate(object obj, bool addSync = false, bool autoBackgroundSync = false, string customSyncType = null, Guid? concurrentGroupingId = null, Guid? groupingId = null);
        Task<bool> AnyNewChanges(IGuidPrimaryKey updated, bool primitivesOnly = false);
        Task<bool> InsertOrUpdateWithChildrenAsync(object obj, bool addSync = false, bool autoBackgroundSync = false, string customSyncType = null, Guid? concurrentGroupingId = null, Guid? groupingId = null);
        Task<ISyncAction> AddSyncOption(object obj, bool autoBackgroundSync = false, string customSyncType = null, Guid? concurrentGroupingId = null, Guid? groupingId = null);
        void TriggerBackgroundSync();
        Task<bool> Insert(object obj, bool addSync = false, bool autoBackgroundSync = false, string customSyncType = null, Guid? concurrentGroupingId = null, Guid? groupingId = null);
        Task<bool> Delete(object obj, bool addSync = false, bool autoBackgroundSync = false);
        Task<bool> InsertOrUpdateRange(object obj, bool addSync = false, bool autoBackgroundSync = false, string customSyncType = null, Guid? concurrentGroupingId = null, Guid? groupingId = null);
        /// <summary>
        /// InsertOrReplace takes skipSync instead, and it defaults to true.
        /// </summary>
        Task<bool> InsertOrReplace(object obj, bool skipSync = true);
        Task<bool> InsertOrReplaceWithChildren(object obj, bool recursive = false);
        /// <summary>
        /// The filter is passed as a string, not as an expression.
        /// </summary>
        Task<List<TRecord>> GetAsync<TRecord>(string where) where TRecord : new();
    }
}
