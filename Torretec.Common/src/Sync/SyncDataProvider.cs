/*
 * Works through queued SyncAction rows. RunQueue picks the actions and claims each one by id, and
 * Process marks it busy, runs it and writes back Processed or the retry counters. Run routes an
 * action to an acknowledgement, to a registered custom visitor, or to the default Download or
 * Upload. These build an api/ URL from the resolved type, call IWebApiComms and store or read the
 * record through IRepoService. Progress and results go out through MessagingCenter messages and
 * the OnSuccessProcess and OnError events.
 */
using Torretec.Common.Models;
using Torretec.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Torretec.Common.Sync
{
    /// <summary>
    /// Runs the SyncAction queue: downloads (FromBroker) fetch from the server and are stored in the
    /// local database, uploads post the local record. A failed action stays queued with its
    /// FailedCount, LastFail and ErrorResponse and is tried again on the next run.
    /// </summary>
    public class SyncDataProvider : ISyncDataProvider<SyncAction>
    {
        /// <summary>
        /// After ten failures an action is tried at most once a day: Outstanding picks it up again
        /// only once its LastFail is at least a day old.
        /// </summary>
        public const int MaxFailedCount = 10;
        /// <summary>
        /// Every MessagingCenter message of this class uses this string as its sender, so
        /// subscribers must listen with it.
        /// </summary>
        const string Message = "SyncDataServiceMessage";

        readonly IWebApiComms _comms;
        readonly IRepoService<SQLiteAsyncConnection> _repo;
        readonly ICredentialService _creds;

        /// <summary>
        /// Maps names to runtime types, filled by RegisterTypeMappings. ResolveType falls back to
        /// it when an action's Type does not load as a full type name.
        /// </summary>
        readonly Dictionary<string, Type> _typeMappings = new Dictionary<string, Type>();
        /// <summary>
        /// The hook dictionaries for download, upload, custom URL and download complete are keyed
        /// by the resolved type's Name. The custom upload and download visitors are keyed by the
        /// name Run computes. Registering again under a key replaces the earlier entry.
        /// </summary>
        readonly Dictionary<string, Func<object, Task<object>>> _downloadVisitors = new Dictionary<string, Func<object, Task<object>>>();
        readonly Dictionary<string, Func<object, Task<object>>> _uploadVisitors = new Dictionary<string, Func<object, Task<object>>>();
        readonly Dictionary<string, Func<ISyncTable, Task<string>>> _customUrlUploadVisitors = new Dictionary<string, Func<ISyncTable, Task<string>>>();
        readonly Dictionary<string, Func<SyncAction, Task<ISyncActionWithData>>> _customUploadVisitors = new Dictionary<string, Func<SyncAction, Task<ISyncActionWithData>>>();
        readonly Dictionary<string, Func<SyncAction, Task<ISyncActionWithData>>> _customDownloadVisitors = new Dictionary<string, Func<SyncAction, Task<ISyncActionWithData>>>();
        readonly Dictionary<string, Func<object, Task<bool>>> _downloadCompleteVisitors = new Dictionary<string, Func<object, Task<bool>>>();

        // Ids of the actions being run now; a visitor may queue and run more actions while its own
        // action runs, so the claim is per action and not one lock for the whole queue.
        readonly ConcurrentDictionary<Guid, bool> _running = new ConcurrentDictionary<Guid, bool>();
        /// <summary>
        /// Holds per-run totals and completed units, keyed by run id and shared by all runs. It is
        /// guarded by locking this object.
        /// </summary>
        readonly SyncActionProgress _progress = new SyncActionProgress();

        /// <summary>
        /// While this is true, every entry into RunQueue waits in 200 ms steps before reading the
        /// queue.
        /// </summary>
        public bool BlockTillAppIsLoaded { get; set; }
        public bool SkipBackground { get; set; }

        public event EventHandler<ISuccessProcessParams> OnSuccessProcess;
        public event EventHandler<object> OnError;

        public SyncDataProvider(IWebApiComms comms, IRepoService<SQLiteAsyncConnection> repo, ICredentialService creds)
        {
            _comms = comms;
            _repo = repo;
            _creds = creds;
        }

        #region Registration
        public void RegisterTypeMappings(Dictionary<string, Type> typeMappings)
        {
            foreach (var m in typeMappings) _typeMappings[m.Key] = m.Value;
        }
        public void RegisterDownloadVisitor(string typeName, Func<object, Task<object>> visitor) => _downloadVisitors[typeName] = visitor;
        public void RegisterUploadVisitor(string typeName, Func<object, Task<object>> visitor) => _uploadVisitors[typeName] = visitor;
        public void RegisterCustomUrlUploadVisitor(string typeName, Func<ISyncTable, Task<string>> visitor) => _customUrlUploadVisitors[typeName] = visitor;
        public void RegisterCustomSyncUploadVisitor(string customSyncType, Func<SyncAction, Task<ISyncActionWithData>> visitor) => _customUploadVisitors[customSyncType] = visitor;
        public void RegisterCustomSyncDownloadVisitor(string customSyncType, Func<SyncAction, Task<ISyncActionWithData>> visitor) => _customDownloadVisitors[customSyncType] = visitor;
        public void RegisterActionDownloadCompleteVisitor(string typeName, Func<object, Task<bool>> visitor) => _downloadCompleteVisitors[typeName] = visitor;
        #endregion

        #region Queue
        /// <summary>
        /// With a list: stores the actions that are not yet in the queue and runs these. Without:
        /// runs everything outstanding.
        /// </summary>
        public async Task<bool> SyncData(List<SyncAction> syncActions = null)
        {
            return await RunQueue(syncActions);
        }

        /// <summary>
        /// The background service's entry; it does nothing while a foreground sync has asked the
        /// background to stand aside (SkipBackground).
        /// </summary>
        public async Task<bool> SyncDataFromService(List<SyncAction> syncActions = null)
        {
            if (SkipBackground) return false;
            return await RunQueue(syncActions);
        }

        /// <summary>
        /// Runs everything outstanding. With triggerNotifications false no progress or per-action
        /// messages are sent, and with log true one console line is written per action.
        /// </summary>
        public async Task<bool> ExecuteSync(bool triggerNotifications = true, bool log = false)
        {
            return await RunQueue(null, triggerNotifications, log);
        }

        /// <summary>
        /// Runs the outstanding actions whose AffectedId or GroupingId is one of the ids; true when
        /// all of them succeeded.
        /// </summary>
        public async Task<bool> SyncDataByAffectedIdOrGroupingId(List<Guid?> ids)
        {
            // Nulls are dropped first, so a null in ids does not match every action that lacks an
            // AffectedId or GroupingId.
            var wanted = ids.Where(o => o.HasValue).ToList();
            var actions = (await Outstanding()).Where(o => wanted.Contains(o.AffectedId) || wanted.Contains(o.GroupingId)).ToList();
            // With no matching action there is nothing to fail, so the result is true and no run
            // is started.
            if (actions.Count == 0) return true;
            return await RunQueue(actions);
        }

        public async Task DoSyncAction(SyncAction syncAction)
        {
            await RunQueue(new List<SyncAction> { syncAction });
        }

        /// <summary>
        /// This also drops the entries of runs still going. Those runs check for their entry before
        /// counting, so they carry on without adding to the counts.
        /// </summary>
        public void ClearProgress()
        {
            lock (_progress)
            {
                _progress.TotalSyncActions.Clear();
                _progress.CompleteSyncActions.Clear();
                _progress.SyncInProgress = false;
            }
        }

        // The service calls this when its last client unbinds, which happens once none of the service's own runs is
        // left ("Complete"). The runs still going are the app's (a foreground sync, or the one run in this process
        // while the service was binding), so they go on: stopping them left their remaining actions queued until a
        // later run, which nothing might start.
        public void OnDestroy()
        {
        }

        /// <summary>
        /// Returns unprocessed actions under the failure limit, plus those at or over it whose last
        /// failure is at least a day old. Example: FailedCount 10 with LastFail 25 hours ago is
        /// picked up, while LastFail 2 hours ago is not. Process writes LastFail with DateTime.Now,
        /// so both sides of the comparison are in local time.
        /// </summary>
        async Task<List<SyncAction>> Outstanding()
        {
            var oneDay = DateTime.Now.AddDays(-1);
            return await _repo.Database.Table<SyncAction>()
                .Where(o => o.Processed == false && (o.FailedCount < MaxFailedCount || (o.FailedCount >= MaxFailedCount && o.LastFail <= oneDay)))
                .OrderBy(o => o.Priority).OrderBy(o => o.DateAdded).ToListAsync();
        }

        async Task<bool> RunQueue(List<SyncAction> syncActions, bool triggerNotifications = true, bool log = false)
        {
            while (BlockTillAppIsLoaded)
                await Task.Delay(200);

            List<SyncAction> actions;
            // Only this path applies the failure limit. Actions passed in by the caller run even
            // when their FailedCount has reached MaxFailedCount.
            if (syncActions == null)
                actions = await Outstanding();
            else
            {
                actions = new List<SyncAction>();
                // Passed actions are sorted by Priority, then DateAdded, and each is matched to
                // its stored row by Id. One already marked processed is dropped from this run.
                foreach (var a in syncActions.Where(o => o != null).OrderBy(o => o.Priority).ThenBy(o => o.DateAdded))
                {
                    var stored = await _repo.Database.Table<SyncAction>().Where(o => o.Id == a.Id).FirstOrDefaultAsync();
                    if (stored == null)
                        await _repo.Database.InsertOrReplaceAsync(a);
                    else if (stored.Processed)
                        continue;
                    else
                    {
                        // The caller's instance runs (it may carry in-memory data), with the
                        // stored retry bookkeeping.
                        a.FailedCount = stored.FailedCount;
                        a.LastFail = stored.LastFail;
                    }
                    actions.Add(a);
                }
            }

            var runId = Guid.NewGuid();
            lock (_progress)
            {
                // Progress is counted in units, and an action weighs its CustomProgressCount, with
                // a minimum of 1. Example: three actions with CustomProgressCount null, 5 and 0
                // give 1 + 5 + 1 = 7.
                _progress.TotalSyncActions[runId] = actions.Sum(o => Math.Max(1, o.CustomProgressCount ?? 1));
                _progress.CompleteSyncActions[runId] = 0;
                _progress.SyncInProgress = true;
            }
            if (triggerNotifications) SendProgress();

            var allDone = true;
            foreach (var action in actions)
            {
                // An action already claimed by another run is left to that run. It makes this run
                // return false and adds nothing to this run's completed count.
                if (!_running.TryAdd(action.Id, true))
                {
                    allDone = false;
                    continue;
                }
                try
                {
                    var ok = await Process(action, triggerNotifications, log);
                    allDone &= ok;
                }
                finally
                {
                    // The claim is released in finally, so an exception out of Process cannot
                    // leave the id claimed and keep every later run from taking the action.
                    _running.TryRemove(action.Id, out _);
                }
                lock (_progress)
                    if (_progress.CompleteSyncActions.ContainsKey(runId))
                        _progress.CompleteSyncActions[runId] += Math.Max(1, action.CustomProgressCount ?? 1);
                if (triggerNotifications) SendProgress();
            }
            // Other runs may still hold claims, so the flag stays true until the last claimed
            // action is released. This run's entries stay in the progress maps until
            // ClearProgress.
            _progress.SyncInProgress = _running.Count > 0;
            return allDone;
        }

        // Subscribers get a copy taken under the lock: runs on other threads change the counts while they read them.
        void SendProgress()
        {
            SyncActionProgress copy;
            lock (_progress)
                copy = new SyncActionProgress
                {
                    TotalSyncActions = new Dictionary<Guid, int>(_progress.TotalSyncActions),
                    CompleteSyncActions = new Dictionary<Guid, int>(_progress.CompleteSyncActions),
                    SyncInProgress = _progress.SyncInProgress,
                    Type = _progress.Type
                };
            MessagingCenter.Send<string, SyncActionProgress>(Message, "Trigger", copy);
        }
        #endregion

        #region One action
        async Task<bool> Process(SyncAction action, bool triggerNotifications, bool log)
        {
            ISyncActionWithData result;
            // Another run may have finished this action since this run read the queue.
            var stored = await _repo.Database.Table<SyncAction>().Where(o => o.Id == action.Id).FirstOrDefaultAsync();
            if (stored != null && stored.Processed)
                return true;
            // The busy flag is saved before the work starts, so the stored row shows the action as
            // busy while it runs.
            action.IsBusy = true;
            await _repo.Database.InsertOrReplaceAsync(action);
            if (triggerNotifications)
                MessagingCenter.Send<string, SyncAction>(Message, "StartSync", action);
            try
            {
                result = await Run(action);
            }
            catch (Exception ex)
            {
                // An exception from a visitor or from the default Download or Upload becomes a
                // failed result whose Data is the exception message, which then ends up in
                // ErrorResponse.
                result = new SyncActionWithData { SyncAction = action, Success = false, Data = ex.Message };
            }

            action.IsBusy = false;
            // Success marks the action processed, an offline result changes only IsBusy, and any
            // other failure raises FailedCount. With AllowInfiniteRetries the count is capped at
            // MaxFailedCount - 1, so 9 stays 9 and Outstanding keeps picking the action up without
            // the one-day wait. Without it, 9 becomes 10.
            if (result.Success)
            {
                action.Processed = true;
                action.ErrorResponse = null;
            }
            else if (!(result.Data is OfflineResult))
            {
                // An offline attempt is not a failure; anything else counts towards the retries.
                action.FailedCount = action.AllowInfiniteRetries ? Math.Min(action.FailedCount + 1, MaxFailedCount - 1) : action.FailedCount + 1;
                action.LastFail = DateTime.Now;
                // A string Data is kept as it is, any other Data is turned into its text, and a
                // failure without Data keeps the previous ErrorResponse.
                action.ErrorResponse = result.Data as string ?? result.Data?.ToString() ?? action.ErrorResponse;
            }
            await _repo.Database.InsertOrReplaceAsync(action);
            if (log)
                Console.WriteLine($"Sync {(action.FromBroker ? "download" : "upload")} {action.CustomSyncType ?? action.MobileDbType} {action.AffectedId}: {(result.Success ? "done" : "failed " + action.ErrorResponse)}");

            // OnError is raised for offline attempts too, carrying whatever ErrorResponse the
            // action already had, which may be null.
            if (result.Success)
            {
                OnSuccessProcess?.Invoke(this, new SuccessProcessParams { Type = action.CustomSyncType ?? action.MobileDbType, SyncAction = action });
                if (triggerNotifications)
                {
                    // The message is named by CustomSyncType, else MobileDbType, else SyncAction,
                    // so listeners subscribe per type.
                    MessagingCenter.Send<string, SyncAction>(Message, action.CustomSyncType ?? action.MobileDbType ?? "SyncAction", action);
                    if (action.GroupingId.HasValue)
                        MessagingCenter.Send<string, Guid>(Message, "GroupingId", action.GroupingId.Value);
                }
            }
            else
                OnError?.Invoke(this, new { SyncAction = action, Error = action.ErrorResponse });
            return result.Success;
        }

        Task<ISyncActionWithData> Run(SyncAction action)
        {
            // Actions with either of these two Type values are only acknowledged through
            // AckNotification; no record is read or stored.
            if (action.Type == "Wso2MobileAck" || action.Type == "PushMobileAck")
                return Ack(action);

            // A custom visitor is named by CustomSyncType; an action without one and without its
            // own Url may be named by its type (a broker message type or InitialSync's LookupValue).
            var visitors = action.FromBroker ? _customDownloadVisitors : _customUploadVisitors;
            // Example: with no CustomSyncType, no Url, no MobileDbType and Type
            // "App.Models.MDBWound, App", the name is MDBWound. Once a Url is set, only a
            // CustomSyncType can select a visitor.
            var name = action.CustomSyncType ?? (string.IsNullOrEmpty(action.Url) ? action.MobileDbType ?? ShortName(action.Type) : null);
            // A matched visitor replaces the default Download or Upload. The download is done
            // first only when the name came from the type, UseTypeMapping is true and the type
            // resolves.
            if (name != null && visitors.TryGetValue(name, out var visitor))
                return action.CustomSyncType == null && action.UseTypeMapping == true && ResolveType(action) != null ? DownloadThen(action, visitor) : visitor(action);
            // A custom sync with no registered visitor fails, and the failure counts towards the
            // retries; it never falls through to the default paths.
            if (action.CustomSyncType != null)
                return Task.FromResult<ISyncActionWithData>(Failed(action, $"No {(action.FromBroker ? "download" : "upload")} visitor registered for {action.CustomSyncType}"));

            return action.FromBroker ? Download(action) : Upload(action);
        }

        // A broker message of a stored type is downloaded first; the visitor of its type then works on the stored record.
        async Task<ISyncActionWithData> DownloadThen(SyncAction action, Func<SyncAction, Task<ISyncActionWithData>> visitor)
        {
            var downloaded = await Download(action);
            return downloaded.Success ? await visitor(action) : downloaded;
        }

        async Task<ISyncActionWithData> Ack(SyncAction action)
        {
            var ok = await _comms.AckNotification(action);
            return ok ? Done(action) : Failed(action, "Ack not accepted");
        }

        async Task<ISyncActionWithData> Download(SyncAction action)
        {
            var type = ResolveType(action);
            if (type == null)
                return Failed(action, $"Unknown type {action.Type ?? action.MobileDbType}");
            var typeName = type.Name;
            var map = new TableMapping(type);

            // A delete only removes the local row. An action without AffectedId has nothing to
            // delete and still counts as done.
            if (action.MessageActionType == (byte)MessageActionType.Delete)
            {
                if (action.AffectedId.HasValue)
                    await _repo.Database.DeleteAsync(action.AffectedId.Value, map);
                return Done(action);
            }

            var url = action.Url;
            // Unlike Upload, the default URL keeps the full type name. Type MDBWound with an
            // AffectedId gives api/MDBWound/{id}, and without one api/MDBWound.
            if (string.IsNullOrEmpty(url))
                url = action.AffectedId.HasValue ? $"api/{typeName}/{action.AffectedId}" : $"api/{typeName}";
            var absolute = url.StartsWith("http://") || url.StartsWith("https://");
            var response = await _comms.GetAsync<string>(url, "", false, absolute, Headers(action), action.Id);
            // A failure while connected becomes an error made of the numeric code and the error
            // text, such as 404 followed by the text. Without a connection the attempt is offline
            // and does not count.
            if (!response.Success)
                return response.IsConnected ? Failed(action, $"{(int)response.ErrorCode} {response.Error}") : Offline(action);

            // Invalid JSON throws here and reaches the catch in Process, which fails the action
            // with the parser's message.
            var items = Parse(response.Data, type);
            foreach (var received in items)
            {
                var item = received;
                // A hook may return a replacement record, and a null return keeps the original.
                // The same rule applies to the upload hook.
                if (_downloadVisitors.TryGetValue(typeName, out var hook))
                    item = await hook(item) ?? item;
                if (item is ISyncTable table)
                    table.ServerCreated = true;
                // InsertOrUpdate is called with addSync left false, so storing a downloaded record
                // queues no sync action of its own.
                if (action.WithChildren == true)
                    await _repo.InsertOrReplaceWithChildren(item, true);
                else
                    await _repo.InsertOrUpdate(item);
                if (_downloadCompleteVisitors.TryGetValue(typeName, out var complete))
                    await complete(item);
            }
            return new SyncActionWithData { SyncAction = action, Success = true, Data = items };
        }

        async Task<ISyncActionWithData> Upload(SyncAction action)
        {
            var type = ResolveType(action);
            if (type == null)
                return Failed(action, $"Unknown type {action.Type ?? action.MobileDbType}");
            var typeName = type.Name;
            IApiResponse<string> response;

            // The default delete URL strips the MDB prefix: MDBWound with AffectedId X posts to
            // api/Wound/delete/X with no body.
            if (action.MessageActionType == (byte)MessageActionType.Delete)
            {
                var deleteUrl = string.IsNullOrEmpty(action.Url) ? $"api/{BaseName(typeName)}/delete/{action.AffectedId}" : action.Url;
                response = await _comms.PostAsync<string>(deleteUrl, null, "", Headers(action), action.Id);
            }
            else
            {
                if (!action.AffectedId.HasValue)
                    return Failed(action, "An upload needs the AffectedId of its record");
                // With WithChildren the record is read together with its children, recursively.
                // Otherwise only the row is read, through a mapping of the resolved type.
                var record = action.WithChildren == true
                    ? await WithChildren(type, action.AffectedId)
                    : await _repo.Database.FindAsync(action.AffectedId.Value, new TableMapping(type));
                // The record was deleted locally after it was queued: nothing is left to send.
                if (record == null)
                    return Done(action);

                if (_uploadVisitors.TryGetValue(typeName, out var hook))
                    record = await hook(record) ?? record;

                // The URL is the first non-empty of three: the type's custom URL visitor (for
                // ISyncTable records only), the action's Url, then api/{BaseName}/update for
                // Update actions or api/{BaseName}/create otherwise, for example api/Wound/create.
                string url = null;
                if (record is ISyncTable table && _customUrlUploadVisitors.TryGetValue(typeName, out var urlVisitor))
                    url = await urlVisitor(table);
                if (string.IsNullOrEmpty(url))
                    url = action.Url;
                if (string.IsNullOrEmpty(url))
                    url = $"api/{BaseName(typeName)}/{(action.MessageActionType == (byte)MessageActionType.Update ? "update" : "create")}";

                response = await _comms.PostAsync<string>(url, record, "", Headers(action), action.Id);
                // Only a record not yet marked ServerCreated is saved again, so repeated updates
                // do not rewrite the row.
                if (response.Success && record is ISyncTable synced && !synced.ServerCreated)
                {
                    // The server holds it now: later saves of this record queue an update.
                    synced.ServerCreated = true;
                    await _repo.Database.InsertOrReplaceAsync(record);
                }
            }
            if (!response.Success)
                return response.IsConnected ? Failed(action, $"{(int)response.ErrorCode} {response.Error}") : Offline(action);
            return new SyncActionWithData { SyncAction = action, Success = true, Data = response.Data };
        }
        #endregion

        #region Helpers
        /// <summary>
        /// A marker type: Process tells an offline attempt from a failure by whether Data is an
        /// OfflineResult.
        /// </summary>
        class OfflineResult { }

        static ISyncActionWithData Done(SyncAction action) => new SyncActionWithData { SyncAction = action, Success = true };
        static ISyncActionWithData Failed(SyncAction action, string error) => new SyncActionWithData { SyncAction = action, Success = false, Data = error };
        static ISyncActionWithData Offline(SyncAction action) => new SyncActionWithData { SyncAction = action, Success = false, Data = new OfflineResult() };

        /// <summary>
        /// Takes the part before the first comma, then its last dot-separated segment:
        /// "App.Models.MDBWound, App" gives MDBWound, and null gives null.
        /// </summary>
        static string ShortName(string type) => type?.Split(',')[0].Split('.').Last();

        static string BaseName(string typeName) => typeName.StartsWith("MDB") ? typeName.Substring(3) : typeName;

        Dictionary<string, string> Headers(SyncAction action)
        {
            var headers = new Dictionary<string, string>();
            if (action.ProjectId.HasValue) headers["project"] = action.ProjectId.ToString();
            if (action.OrganisationId.HasValue) headers["organisation-context"] = action.OrganisationId.ToString();
            // Without project or organisation ids the comms call gets null instead of an empty
            // dictionary.
            return headers.Count == 0 ? null : headers;
        }

        /// <summary>
        /// Broker messages name the type by its short name (UseTypeMapping); local actions carry
        /// the assembly-qualified name.
        /// </summary>
        Type ResolveType(SyncAction action)
        {
            // Tries in this order: loading Type as a full type name (skipped when UseTypeMapping
            // is true, and giving null instead of throwing), then the mappings under Type, under
            // MobileDbType and under Type's short name. An unloadable "App.Models.MDBWound, App"
            // resolves through the MDBWound mapping.
            Type type = null;
            if (action.UseTypeMapping != true && !string.IsNullOrEmpty(action.Type))
                type = Type.GetType(action.Type, false);
            if (type == null && action.Type != null && _typeMappings.TryGetValue(action.Type, out var mapped))
                type = mapped;
            if (type == null && action.MobileDbType != null && _typeMappings.TryGetValue(action.MobileDbType, out mapped))
                type = mapped;
            if (type == null && ShortName(action.Type) is string shortName && _typeMappings.TryGetValue(shortName, out mapped))
                type = mapped;
            return type;
        }

        async Task<object> WithChildren(Type type, Guid? id)
        {
            // The type is known only at run time, so the generic method is built by reflection
            // after finding it by name alone.
            var method = typeof(IRetrySQLiteAsyncConnection).GetMethod(nameof(IRetrySQLiteAsyncConnection.FindWithChildrenAsync)).MakeGenericMethod(type);
            var task = (Task)method.Invoke(_repo.Database, new object[] { id, true, default(System.Threading.CancellationToken) });
            await task;
            // A Task<T> with a runtime T exposes its record only through Result, which is read by
            // reflection after the await.
            return task.GetType().GetProperty("Result").GetValue(task);
        }

        /// <summary>
        /// The body is one record or a list of them; an empty body (204) gives none.
        /// </summary>
        static List<object> Parse(string json, Type type)
        {
            // An empty or whitespace body or a literal null gives no records, and null elements of
            // an array are skipped.
            var items = new List<object>();
            if (string.IsNullOrWhiteSpace(json)) return items;
            // Null JSON values are ignored, so they leave the record's defaults in place, and enum
            // values may arrive as names.
            var settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
            settings.Converters.Add(new Newtonsoft.Json.Converters.StringEnumConverter());
            var token = JToken.Parse(json);
            if (token is JArray array)
                items.AddRange(array.Where(o => o.Type != JTokenType.Null).Select(o => o.ToObject(type, JsonSerializer.Create(settings))));
            else if (token.Type != JTokenType.Null)
                items.Add(token.ToObject(type, JsonSerializer.Create(settings)));
            return items;
        }
        #endregion
    }
}
