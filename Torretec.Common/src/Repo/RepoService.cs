/*
 * Persists rows in a local SQLite database and records local changes as SyncAction rows that the
 * outstanding-action queries later return. Writes go through the retry-wrapped Database
 * connection. InsertOrUpdate and Insert give rows with an empty Id a new Guid, and for sync tables
 * AddSyncOption queues a Create or an Update depending on ServerCreated. InsertOrUpdate copies
 * ServerCreated from the stored copy before writing, so a row the server already knows is queued
 * as an Update. Queued actions are skipped when a matching unprocessed one was added in the last
 * five minutes, and records are looked up by type name through reflection.
 */
using Torretec.Common.MessagingCenterMessages;
using Torretec.Common.Sync;
using Torretec.Interfaces;
using Newtonsoft.Json;
using Polly;
using SQLite;
using SQLiteNetExtensionsAsync.Extensions;
using SQLiteNetExtensionsAsync.Extensions.Exceptions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Torretec.Common.Repo
{
    /// <summary>
    /// Objects handled as ISyncTable are also cast to IGuidPrimaryKey throughout, so sync tables
    /// must implement both interfaces.
    /// </summary>
    public class RepoService : IRepoService<SQLiteAsyncConnection>
    {
        public RepoService(SQLiteAsyncConnection db)
        {
            // All queries and writes below go through this retry wrapper. RawDatabase keeps the
            // unwrapped connection, and GetAsync reads only its table mappings.
            Database = new RetrySQLiteAsyncConnection(db);
            RawDatabase = db;
        }

        public IRetrySQLiteAsyncConnection Database { get; set; }
        public SQLiteAsyncConnection RawDatabase { get; set; }
        /// <summary>
        /// The same connection as Database.
        /// </summary>
        public IRetrySQLiteAsyncConnection Master => Database;
        /// <summary>
        /// Set by callers around writes of derived rows; it is only kept here.
        /// </summary>
        public bool Track { get; set; } = true;

        /// <summary>
        /// Exponential back-off delay: attempt 1 waits 2 ms, attempt 3 waits 8 ms and attempt 10
        /// waits 1024 ms, so ten retries wait 2046 ms in total.
        /// </summary>
        public static TimeSpan pollyRetryAttempt(int attemptNumber) => TimeSpan.FromMilliseconds(Math.Pow(2, attemptNumber));

        public async Task<bool> InsertOrUpdateSkipSync(object obj, bool skipSync = true)
        {
            // The default skipSync of true maps to addSync false, so only the row is written, with
            // no background trigger, custom type or grouping.
            return await InsertOrUpdate(obj, !skipSync, false, null, null, null);
        }

        protected static Task<T> AttemptAndRetry<T>(Func<Task<T>> action, int numRetries = 10)
        {
            // Retries only when the action throws SQLiteException, up to numRetries more times
            // with pollyRetryAttempt delays. Any other exception, or the last SQLiteException,
            // reaches the caller.
            return Policy.Handle<SQLiteException>().WaitAndRetryAsync(numRetries, pollyRetryAttempt)
            .ExecuteAsync(action);
        }

        /// <summary>
        /// Writes the row by insert-or-replace and queues a sync action when addSync is set and the
        /// type is an ISyncTable. With addSync false, autoBackgroundSync alone still triggers a
        /// background sync.
        /// </summary>
        public async Task<bool> InsertOrUpdate(object obj, bool addSync = false, bool autoBackgroundSync = false,
            string customSyncType = null, Guid? concurrentGroupingId = null, Guid? groupingId = null)
        {
            // Copies ServerCreated from the stored copy when the incoming object lacks it, so a
            // server-known row is not queued again as a Create. A missing stored row leaves the
            // flag as it is.
            if (typeof(ISyncTable).IsAssignableFrom(obj.GetType()))
            {
                if (!((ISyncTable)obj).ServerCreated)
                {
                    var item = await GetRecord(obj.GetType().AssemblyQualifiedName, ((IGuidPrimaryKey)obj).Id);
                    if (item != null)
                        if (item.ServerCreated)
                            ((ISyncTable)obj).ServerCreated = true;
                }
            }

            if (typeof(IGuidPrimaryKey).IsAssignableFrom(obj.GetType()))
            {
                // A new Id means a new row, so addSync is kept as passed.
                if (((IGuidPrimaryKey)obj).Id == Guid.Empty)
                {
                    ((IGuidPrimaryKey)obj).Id = Guid.NewGuid();
                }
                else if (typeof(ISyncTable).IsAssignableFrom(obj.GetType()) && addSync)
                {
                    // For an existing Id, addSync is narrowed to whether any property differs from
                    // the stored copy, so saving an unchanged object queues nothing.
                    addSync = await AnyNewChanges(((IGuidPrimaryKey)obj), false);
                }
            }

            // The row is written before the sync action, so a failed write throws before anything
            // is queued.
            await Database.InsertOrReplaceAsync(obj);
            if (addSync && typeof(ISyncTable).IsAssignableFrom(obj.GetType()))
            {
                await AddSyncOption(obj, autoBackgroundSync, customSyncType, concurrentGroupingId, groupingId);
            }
            else if (autoBackgroundSync)
                TriggerBackgroundSync();

            return true;
        }

        /// <summary>
        /// Returns true when the row is new (empty Id or not stored) or differs from the stored
        /// copy. Any exception also gives true, so a failed comparison leads to queueing.
        /// </summary>
        public async Task<bool> AnyNewChanges(IGuidPrimaryKey updated, bool primitivesOnly = false)
        {
            try
            {
                if (updated.Id == Guid.Empty)
                    return true;
                var original = await GetRecord(updated.GetType().AssemblyQualifiedName, updated.Id);
                if (original == null)
                    return true;
                return AnyChanges(original, updated, primitivesOnly);
            }
            catch (Exception ex)
            {
                return true;
            }
        }

        /// <summary>
        /// Follows the InsertOrUpdate flow, but an exception from the change check is swallowed and
        /// leaves addSync as passed.
        /// </summary>
        public async Task<bool> InsertOrUpdateWithChildrenAsync(object obj, bool addSync = false, bool autoBackgroundSync = false,
            string customSyncType = null, Guid? concurrentGroupingId = null, Guid? groupingId = null)
        {
            try
            {
                if (typeof(ISyncTable).IsAssignableFrom(obj.GetType()))
                {
                    if (!((ISyncTable)obj).ServerCreated)
                    {
                        var item = await GetRecord(obj.GetType().AssemblyQualifiedName, ((IGuidPrimaryKey)obj).Id);
                        if (item != null)
                            if (item.ServerCreated)
                                ((ISyncTable)obj).ServerCreated = true;
                    }
                }


                if (typeof(IGuidPrimaryKey).IsAssignableFrom(obj.GetType()))
                {
                    if (((IGuidPrimaryKey)obj).Id == Guid.Empty)
                    {
                        ((IGuidPrimaryKey)obj).Id = Guid.NewGuid();
                    }
                    else
                    {
                        try
                        {
                            if (typeof(ISyncTable).IsAssignableFrom(obj.GetType()) && addSync)
                            {
                                addSync = await AnyNewChanges(((IGuidPrimaryKey)obj), false);
                            }
                        }
                        catch { }
                    }
                }
                // The true argument makes the write recursive, so related child objects are
                // written along with the row.
                await Database.InsertOrReplaceWithChildrenAsync(obj, true);
                if (addSync && typeof(ISyncTable).IsAssignableFrom(obj.GetType()))
                    await AddSyncOption(obj, autoBackgroundSync, customSyncType, concurrentGroupingId, groupingId);
                else if (autoBackgroundSync)
                    TriggerBackgroundSync();
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds one SyncAction for obj and stores it unless a matching one is pending. The action
        /// is returned either way; when a duplicate was found, the returned instance is not stored.
        /// </summary>
        public async Task<ISyncAction> AddSyncOption(object obj, bool autoBackgroundSync = false, string customSyncType = null,
            Guid? concurrentGroupingId = null, Guid? groupingId = null)
        {
            var actionType = GetSyncActionObjectType(obj);

            // An earlier Create action for the same Id, type and custom type, processed or not,
            // sets ServerCreated on obj (in memory only), so this action becomes an Update.
            if (!((ISyncTable)obj).ServerCreated)
            {
                var matchId = ((IGuidPrimaryKey)obj).Id;
                var exists = await Database.Table<SyncAction>().Where(o => o.AffectedId == matchId && o.Type == actionType && o.CustomSyncType == customSyncType && o.MessageActionType == (byte)MessageActionType.Create).FirstOrDefaultAsync();
                if (exists != null)
                    ((ISyncTable)obj).ServerCreated = true;
            }
            var newSyncAction = new SyncAction()
            {
                AffectedId = ((IGuidPrimaryKey)obj).Id,
                DateAdded = DateTime.Now,
                MessageActionType =((ISyncTable)obj).ServerCreated ? (byte)MessageActionType.Update : (byte)MessageActionType.Create,
                Priority = 1,
                Type = actionType,
                Url = GetSyncActionUrl(obj, customSyncType),
                FromBroker = false,
                MobileDbType = obj.GetType().Name,
                CustomSyncType = customSyncType,
                ConcurrentGroupingId = concurrentGroupingId,
                GroupingId = groupingId
            };

            // An unprocessed action with the same Id, type, custom type and action kind added in
            // the last five minutes suppresses the insert. Example: changing a server row at 10:00
            // and again at 10:03 stores one Update, and a change at 10:06 stores a second one.
            var recentTime = DateTime.Now.AddMinutes(-5);
            var exists2 = await Database.Table<SyncAction>().Where(o => o.AffectedId == newSyncAction.AffectedId && o.Type == newSyncAction.Type && o.CustomSyncType == newSyncAction.CustomSyncType && o.MessageActionType == newSyncAction.MessageActionType && o.Processed == false && o.DateAdded >= recentTime).CountAsync();
            if (exists2 == 0)
                await Database.InsertAsync(newSyncAction);
            if (autoBackgroundSync)
                TriggerBackgroundSync();

            return newSyncAction;
        }

        public void TriggerBackgroundSync()
        {
            // Sends the background-sync message through Xamarin.Forms MessagingCenter with a null
            // action list; subscribers to that message perform the sync.
            MessagingCenter.Send<string, List<SyncAction>>(MessagingCenterMessages.MessagingCenterMessages.SyncDataServiceMessage, MessagingCenterMessages.MessagingCenterMessages.SyncDataServiceMessageBackGroundSync, null);
        }

        /// <summary>
        /// Records a row received from the server: ServerCreated is set on obj in memory, and a
        /// Create action with FromBroker true and priority 0 is queued without a Url or custom
        /// type. The five-minute check here also matches on FromBroker.
        /// </summary>
        public async Task<bool> AddGetSyncOption(object obj, bool autoBackgroundSync = false)
        {
            var actionType = GetSyncActionObjectType(obj);
            ((ISyncTable)obj).ServerCreated = true;
            var newSyncAction = new SyncAction()
            {
                AffectedId = ((IGuidPrimaryKey)obj).Id,
                DateAdded = DateTime.Now,
                MessageActionType = (byte)MessageActionType.Create,
                Priority = 0,
                Type = actionType,
                FromBroker = true,
                MobileDbType = obj.GetType().Name
            };
            var recentTime = DateTime.Now.AddMinutes(-5);
            var exists2 = await Database.Table<SyncAction>().Where(o => o.FromBroker == newSyncAction.FromBroker && o.AffectedId == newSyncAction.AffectedId && o.Type == newSyncAction.Type && o.CustomSyncType == newSyncAction.CustomSyncType && o.MessageActionType == newSyncAction.MessageActionType && o.Processed == false && o.DateAdded >= recentTime).CountAsync();

            if (exists2 == 0)
                await Database.InsertAsync(newSyncAction);
            if (autoBackgroundSync)
                TriggerBackgroundSync();

            return true;
        }

        /// <summary>
        /// Queues a Delete action (priority 0, FromBroker false, no Url) with the same five-minute
        /// check. obj only needs to be an IGuidPrimaryKey, not an ISyncTable.
        /// </summary>
        async Task<bool> AddDeleteSyncOption(object obj, bool autoBackgroundSync = false)
        {
            var actionType = GetSyncActionObjectType(obj);

            var newSyncAction = new SyncAction()
            {
                AffectedId = ((IGuidPrimaryKey)obj).Id,
                DateAdded = DateTime.Now,
                MessageActionType = (byte)MessageActionType.Delete,
                Priority = 0,
                Type = actionType,
                FromBroker = false,
                MobileDbType = obj.GetType().Name
            };

            var recentTime = DateTime.Now.AddMinutes(-5);
            var exists = await Database.Table<SyncAction>().Where(o => o.FromBroker == newSyncAction.FromBroker && o.AffectedId == newSyncAction.AffectedId && o.Type == newSyncAction.Type && o.CustomSyncType == newSyncAction.CustomSyncType && o.MessageActionType == newSyncAction.MessageActionType && o.Processed == false && o.DateAdded >= recentTime).CountAsync();
            if (exists == 0)
                await Database.InsertAsync(newSyncAction);
            if (autoBackgroundSync)
                TriggerBackgroundSync();

            return true;
        }

        /// <summary>
        /// Plain insert: an empty Id is replaced first. Unlike InsertOrUpdate, it does no
        /// ServerCreated carry-over and no change check, so with addSync set a sync action is
        /// always requested, still subject to AddSyncOption's duplicate check.
        /// </summary>
        public async Task<bool> Insert(object obj, bool addSync = false, bool autoBackgroundSync = false,
            string customSyncType = null, Guid? concurrentGroupingId = null, Guid? groupingId = null)
        {

            if (typeof(IGuidPrimaryKey).IsAssignableFrom(obj.GetType()))
            {
                if (((IGuidPrimaryKey)obj).Id == Guid.Empty)
                {
                    ((IGuidPrimaryKey)obj).Id = Guid.NewGuid();
                    await Database.InsertAsync(obj);
                }
                else
                    await Database.InsertAsync(obj);

            }
            else
                await Database.InsertAsync(obj);
            if (addSync && typeof(ISyncTable).IsAssignableFrom(obj.GetType()))
            {
                await AddSyncOption(obj, autoBackgroundSync, customSyncType, concurrentGroupingId, groupingId);
            }
            else if (autoBackgroundSync)
                TriggerBackgroundSync();
            return true;
        }

        string GetSyncActionObjectType(object obj)
        {
            // Produces the assembly-qualified form that GetRecord can resolve with Type.GetType.
            return obj.GetType().AssemblyQualifiedName;
        }

        /// <summary>
        /// cType picks the branch (customSyncType, or the class name when that is null), while the
        /// path uses the class name minus a leading "MDB". Example: an MDBOrder that is not yet
        /// server-created gives api/Order/create, joined with the platform path separator, and once
        /// created it gives api/Order/update.
        /// </summary>
        string GetSyncActionUrl(object obj, string customSyncType = null)
        {
            bool serverCreated = ((ISyncTable)obj).ServerCreated;
            string cType = customSyncType;
            if (customSyncType == null)
                cType = obj.GetType().Name;

            var baseTypeName = obj.GetType().Name;
            if (baseTypeName.StartsWith("MDB"))
                baseTypeName = baseTypeName.Substring(3, baseTypeName.Length - 3);

            // cType equals "Trip" only for customSyncType "Trip" or a class named exactly Trip. A
            // server-created row then goes to api/{baseTypeName}/update, otherwise to
            // api/Trip/confirm instead of create.
            if (cType == "Trip")
            {
                if (serverCreated)
                    return Path.Combine("api/" + baseTypeName, !serverCreated ? "create" : "update");
                return Path.Combine("api/Trip/confirm");
            }

            return Path.Combine("api/" + baseTypeName, !serverCreated ? "create" : "update");
        }

        /// <summary>
        /// Writes the row as given (a server copy); a sync action is queued only when skipSync is
        /// false.
        /// </summary>
        public async Task<bool> InsertOrReplace(object obj, bool skipSync = true)
        {
            await Database.InsertOrReplaceAsync(obj);
            // Uses AddSyncOption's defaults: no background trigger, custom type or grouping.
            if (!skipSync && obj is ISyncTable)
                await AddSyncOption(obj);
            return true;
        }

        /// <summary>
        /// Writes the row with its children as given (a server copy); no sync action is queued.
        /// </summary>
        public async Task<bool> InsertOrReplaceWithChildren(object obj, bool recursive = false)
        {
            await Database.InsertOrReplaceWithChildrenAsync(obj, recursive);
            return true;
        }

        /// <summary>
        /// The stored rows of a table that match the caller's where clause.
        /// </summary>
        public async Task<List<T>> GetAsync<T>(string where) where T : new()
        {
            // Uses the mapped table name when T is registered on the raw connection, otherwise the
            // class name. The where text is placed into the SQL as is, so it must be valid SQLite.
            var table = RawDatabase.TableMappings.FirstOrDefault(o => o.MappedType == typeof(T))?.TableName ?? typeof(T).Name;
            return await Database.QueryAsync<T>($"select * from \"{table}\" where {where}");
        }

        public async Task<bool> Delete(object obj, bool addSync = false, bool autoBackgroundSync = false)
        {

            // A null obj is a no-op that returns true.
            if (obj == null)
                return true;

            // Delete errors are swallowed. With addSync set, a Delete action is queued whether or
            // not the row was removed.
            try
            {
                await Database.DeleteAsync(obj);
            }
            catch (Exception err) { }

            if (addSync)
                await AddDeleteSyncOption(obj, autoBackgroundSync);
            return true;
        }

        /// <summary>
        /// Unprocessed actions with FailedCount under 10, or 10 or more whose last failure is at
        /// least a day old. Ordered by priority, then
        /// by age.
        /// </summary>
        public async Task<List<SyncAction>> GetOustandingSyncActions()
        {
            // The cutoff uses local time, so it matches only LastFail values written in local
            // time.
            DateTime OneDay = DateTime.Now.AddDays(-1);

            var messages = await Database.Table<SyncAction>()
                .Where(o => o.Processed == false && (o.FailedCount < SyncDataProvider.MaxFailedCount || (o.FailedCount >= SyncDataProvider.MaxFailedCount && o.LastFail <= OneDay))) // take each one a time
                .OrderBy(o => o.Priority).OrderBy(o => o.DateAdded).ToListAsync();

            return messages;
        }

        public async Task<bool> StillOutstandingAction(SyncAction syncAction)
        {
            // An action that is not yet stored is inserted and reported as outstanding. A stored
            // one counts as outstanding under the same filter as GetOustandingSyncActions.
            if (await Database.Table<SyncAction>().Where(o => o.Id == syncAction.Id).CountAsync() == 0)
            {
                await Database.InsertOrReplaceAsync(syncAction);
                return true;
            }
            DateTime OneDay = DateTime.Now.AddDays(-1);

            var messages = await Database.Table<SyncAction>()
                .Where(o => o.Id == syncAction.Id && o.Processed == false && (o.FailedCount < SyncDataProvider.MaxFailedCount || (o.FailedCount >= SyncDataProvider.MaxFailedCount && o.LastFail <= OneDay))) // take each one a time
                .OrderBy(o => o.Priority).OrderBy(o => o.DateAdded).CountAsync();

            return messages > 0;
        }

        public async Task<bool> UpdateServerProcessed(string tableName, Guid Id)
        {
            // tableName is resolved as a type name by GetRecord, so it must be one that
            // Type.GetType accepts, such as an assembly-qualified name. The row must already be
            // stored.
            var dbRecord = await this.GetRecord(tableName, Id);
            dbRecord.ServerCreated = true;
            // Saved with InsertOrUpdate defaults, so no sync action is queued.
            await InsertOrUpdate(dbRecord);

            return true;
        }

        public async Task<ISyncTable> GetRecordWithChildren(String name, params object[] parameters)
        {

            try
            {
                // Resolves the type by name and closes the first public GetWithChildrenAsync on
                // the connection's runtime type over it. It invokes that method with parameters,
                // awaits the task and reads its Result by reflection.
                Type type = Type.GetType(name);
                var myMethodInfo = Database.GetType().GetMethods().FirstOrDefault(o => o.Name == "GetWithChildrenAsync");
                var method = myMethodInfo.MakeGenericMethod(type);

                var dtoWebs = (Task)method.Invoke(Database, parameters);
                await dtoWebs;
                var result2 = dtoWebs.GetType().GetProperty("Result").GetValue(dtoWebs);

                return (ISyncTable)result2;

            }
            catch (Exception err)
            {
                // Any failure returns null, including an unknown type name, a wrong argument list
                // or a result that is not an ISyncTable.
                return null;
            }

        }


        IEnumerable<MethodInfo> GetExtensionMethods(Assembly assembly, Type extendedType)
        {
            // Lists static extension methods whose first parameter type is exactly extendedType,
            // taken from non-generic, non-nested types in the assembly. The filtering runs only
            // when the result is enumerated.
            var query = from type in assembly.GetTypes()
                        where type.IsGenericType == false && type.IsNested == false
                        from method in type.GetMethods(BindingFlags.Static
                            | BindingFlags.Public | BindingFlags.NonPublic)
                        where method.IsDefined(typeof(ExtensionAttribute), false)
                        where method.GetParameters()[0].ParameterType == extendedType
                        select method;
            return query;
        }

        public async Task<ISyncTable> GetRecord(String name, params object[] parameters)
        {
            try
            {

                Type type = Type.GetType(name);
                // Uses the same reflection path as GetRecordWithChildren, but through the first
                // public FindAsyncById. A missing row casts to null.
                var myMethodInfo = Database.GetType().GetMethods().FirstOrDefault(o => o.Name == "FindAsyncById");
                var method = myMethodInfo.MakeGenericMethod(type);

                var dtoWebs = (Task)method.Invoke(Database, parameters);
                await dtoWebs;
                var result2 = dtoWebs.GetType().GetProperty("Result").GetValue(dtoWebs);

                return (ISyncTable)result2;
            }
            catch (SQLiteException err)
            {
                // Database errors are rethrown. Other failures, such as an unresolvable type name
                // or a result that is not an ISyncTable, return null.
                throw err;
            }
            catch
            {
                return null;
            }
        }

        public async Task<bool> InsertOrUpdateRange(object obj, bool addSync = false, bool autoBackgroundSync = false,
            string customSyncType = null, Guid? concurrentGroupingId = null, Guid? groupingId = null)
        {
            try
            {
                //enumerate and insertorupdate
                if (obj is ICollection && ((ICollection)obj).Count > 0)
                {
                    foreach (var item in (ICollection)obj)
                    {
                        await this.InsertOrUpdate(item, addSync, autoBackgroundSync, customSyncType, concurrentGroupingId, groupingId);
                    }
                    return true;
                }
                else
                    return false;
            }
            catch
            {
                // Returns false for a non-collection, an empty collection or any exception.
                // Elements written before the failure stay written.
                return false;
            }
        }

        public bool AnyChanges(object originalObject, object newObject, bool primitivesOnly = false)
        {
            // Properties are read through newObject's type on both objects, so originalObject must
            // be an instance of that type, as GetRecord returns for the same type name.
            PropertyInfo[] originalProperties;
            // Limits the check to primitive, decimal, string and DateTime properties, so nullable
            // types such as int? are skipped.
            if (primitivesOnly)
                originalProperties = newObject.GetType().GetProperties().Where(o => o.PropertyType.IsPrimitive || o.PropertyType == typeof(decimal) || o.PropertyType == typeof(string) || o.PropertyType == typeof(DateTime)).ToArray();
            else
                originalProperties = newObject.GetType().GetProperties().ToArray();
            // object.Equals is used, so reference types without an Equals override count as
            // different when loaded separately, even with equal content. Example: Name "A" against
            // "B" gives true.
            return originalProperties.Any(p =>
            !object.Equals(p.GetValue(originalObject, null), p.GetValue(newObject, null)));
        }
    }
}
