/*
 * Tests the sync queue end to end: each test gets its own SQLite file and a local HttpListener on
 * a free port standing in for the services API, with SyncDataProvider built over a real
 * WebApiCommsService aimed at it. Serve records each non-comms request and replies with whatever
 * _answer returns, so a test swaps _answer to script success, failure or side effects. The test
 * then runs SyncData and checks the stored SyncAction rows, the synced rows and the recorded
 * requests. xUnit makes a new instance per test, so none of these fields carry over between tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using CYVOVAN.Core.Models.Mobile;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using Torretec.Common;
using Torretec.Common.Repo;
using Torretec.Common.Sync;
using Torretec.Interfaces;
using Xunit;

namespace DorveLor.Tests
{
    /// <summary>
    /// The sync queue against a local HTTP listener, through the real WebApiCommsService and a
    /// real SQLite file.
    /// </summary>
    public class SyncTests : IAsyncLifetime
    {
        /// <summary>
        /// A fresh Guid per instance keeps every test on its own database file, which DisposeAsync
        /// deletes.
        /// </summary>
        readonly string _dbPath = Path.Combine(Path.GetTempPath(), $"synctests-{Guid.NewGuid()}.db3");
        readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Filled on the listener loop under a lock; comms requests are left out, so tests count
        /// only API calls.
        /// </summary>
        readonly List<(string Method, string Path, string Body)> _requests = new List<(string, string, string)>();
        /// <summary>
        /// Default reply is 200 with an empty body for any method and path; tests replace it before
        /// calling SyncData.
        /// </summary>
        Func<string, string, (int Status, string Body)> _answer = (method, path) => (200, "");
        SQLiteAsyncConnection _db;
        RepoService _repo;
        SyncDataProvider _sync;

        public async Task InitializeAsync()
        {
            // The same address is the services API and, with "comms/" added, the comms endpoint,
            // so both land in Serve.
            var url = TestSetup.FreeLocalUrl();
            _listener.Prefixes.Add(url);
            _listener.Start();
            // Serve runs unawaited and ends once the listener stops.
            _ = Task.Run(Serve);

            _db = new SQLiteAsyncConnection(_dbPath);
            // Only the queue table and the one model these tests sync are created.
            await _db.CreateTablesAsync<SyncAction, FollowUpType>();
            _repo = new RepoService(_db);
            var creds = new TestCredentials();
            // TokenClientService.Configuration is static, so each test points it at its own
            // listener before building the services.
            TokenClientService.Configuration = new IdentityConfiguration { ServicesApi = url };
            var comms = new WebApiCommsService(_repo, creds, null, "1", url + "comms/");
            _sync = new SyncDataProvider(comms, _repo, creds);
        }

        async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // GetContextAsync throws once DisposeAsync stops the listener; returning ends the
                // loop.
                try { context = await _listener.GetContextAsync(); }
                catch { return; }
                var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
                var path = context.Request.Url.AbsolutePath;
                // Comms paths always get 200 with "null" and skip _answer, so a failing _answer
                // only hits API calls.
                var answer = path.StartsWith("/comms/") ? (200, "null") : _answer(context.Request.HttpMethod, path);
                if (!path.StartsWith("/comms/"))
                    lock (_requests) _requests.Add((context.Request.HttpMethod, path, body));
                context.Response.StatusCode = answer.Item1;
                var bytes = System.Text.Encoding.UTF8.GetBytes(answer.Item2);
                await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public async Task DisposeAsync()
        {
            _listener.Stop();
            await _db.CloseAsync();
            File.Delete(_dbPath);
        }

        async Task<SyncAction> Stored(Guid id) => await _db.Table<SyncAction>().Where(o => o.Id == id).FirstAsync();

        [Fact]
        public async Task SavedRowIsUploadedAndItsActionMarkedDone()
        {
            var row = new FollowUpType { Name = "Review in a week" };
            // addSync: true queues a SyncAction beside the row; it is the only action, so
            // FirstAsync picks it.
            await _repo.InsertOrUpdate(row, addSync: true);
            var queued = await _db.Table<SyncAction>().FirstAsync();

            await _sync.SyncData();

            var request = Assert.Single(_requests);
            Assert.Equal(("POST", "/api/FollowUpType/create"), (request.Method, request.Path));
            Assert.Equal("Review in a week", (string)JObject.Parse(request.Body)["Name"]);
            Assert.True((await Stored(queued.Id)).Processed);
            Assert.True((await _db.FindAsync<FollowUpType>(row.Id)).ServerCreated);
        }

        [Fact]
        public async Task FailedUploadStaysQueuedAndGoesOnTheNextRun()
        {
            await _repo.InsertOrUpdate(new FollowUpType { Name = "Call back" }, addSync: true);
            var queued = await _db.Table<SyncAction>().FirstAsync();
            // Every API call now answers 500 with "server down", which the run should record on
            // the action.
            _answer = (method, path) => (500, "server down");

            await _sync.SyncData();

            var failed = await Stored(queued.Id);
            Assert.False(failed.Processed);
            Assert.Equal(1, failed.FailedCount);
            Assert.NotNull(failed.LastFail);
            Assert.Contains("server down", failed.ErrorResponse);

            _answer = (method, path) => (200, "");
            await _sync.SyncData();

            // One post from the failed run plus one from the retry makes two.
            Assert.Equal(2, _requests.Count(o => o.Path == "/api/FollowUpType/create"));
            Assert.True((await Stored(queued.Id)).Processed);
        }

        // An upload that failed the tenth time goes again once its last failure is a day old.
        [Fact]
        public async Task UploadFailedTenTimesGoesAgainAfterADay()
        {
            await _repo.InsertOrUpdate(new FollowUpType { Name = "Call back" }, addSync: true);
            var queued = await _db.Table<SyncAction>().FirstAsync();
            // The action is set to the failure limit with its last failure two days back, past the
            // one-day wait, so this run should send it.
            queued.FailedCount = SyncDataProvider.MaxFailedCount;
            queued.LastFail = DateTime.Now.AddDays(-2);
            await _db.UpdateAsync(queued);

            await _sync.SyncData();

            Assert.True((await Stored(queued.Id)).Processed);
        }

        // The background service unbinding (OnDestroy) while the app's own run goes on leaves nothing of that run queued.
        [Fact]
        public async Task RunGoesOnWhenTheServiceUnbinds()
        {
            await _repo.InsertOrUpdate(new FollowUpType { Name = "First" }, addSync: true);
            await _repo.InsertOrUpdate(new FollowUpType { Name = "Second" }, addSync: true);
            // The reply calls OnDestroy while SyncData is mid-upload, as the service unbinding
            // would; both actions must still end processed.
            _answer = (method, path) => { _sync.OnDestroy(); return (200, ""); };

            await _sync.SyncData();

            Assert.All(await _db.Table<SyncAction>().ToListAsync(), o => Assert.True(o.Processed));
        }

        [Fact]
        public async Task DownloadActionStoresTheRows()
        {
            var rows = new[] { new FollowUpType { Id = Guid.NewGuid(), Name = "Two weeks" }, new FollowUpType { Id = Guid.NewGuid(), Name = "A month" } };
            // Only the lowercase path matching the action's Url gets the rows; anything else is
            // 404.
            _answer = (method, path) => path == "/api/followUpType/available" ? (200, JsonConvert.SerializeObject(rows)) : (404, "");
            // This download action is handed to SyncData directly rather than read from the queue;
            // the last assert finds it stored as processed.
            var download = new SyncAction(typeof(FollowUpType)) { Url = "api/followUpType/available" };

            await _sync.SyncData(new List<SyncAction> { download });

            var stored = await _db.Table<FollowUpType>().ToListAsync();
            // Names are sorted so the check does not depend on insert order.
            Assert.Equal(new[] { "A month", "Two weeks" }, stored.Select(o => o.Name).OrderBy(o => o));
            Assert.All(stored, o => Assert.True(o.ServerCreated));
            Assert.True((await Stored(download.Id)).Processed);
        }
    }
}
