/*
 * Tests that the worklist export writes a patient's row into worklist.xlsx on the DCMWL SMB share.
 * Each test gets a fresh SQLite database, registers the repository, credentials, web API comms and
 * sync provider in FreshIOC, and runs SetupCustomUploadSyncActions; DisposeAsync removes every
 * registration again. A test queues a TTExcelModality SyncAction, runs SyncData, then checks the
 * action's Processed state and reads the file back over SMB2 with OnShare, picking one row out
 * with Row. The Samba settings page model is driven by reflection to save or test the share
 * settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ClosedXML.Excel;
using CYVOVAN.Core.Models.Mobile;
using DorveLor.Bootstrap;
using DorveLor.Core.Providers;
using DorveLor.Providers.Interfaces;
using FreshMvvm;
using SMBLibrary;
using SMBLibrary.Client;
using SQLite;
using Torretec.Common;
using Torretec.Common.Repo;
using Torretec.Common.Sync;
using Torretec.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace DorveLor.Tests
{
    /// <summary>
    /// The worklist export to the DCMWL share of the local Samba (stubs/Server/start).
    /// </summary>
    public class WorklistTests : IAsyncLifetime
    {
        SQLiteAsyncConnection _db;
        RepoService _repo;
        SyncDataProvider _sync;

        // The services SetupContainer registers, over a fresh database.
        public async Task InitializeAsync()
        {
            _db = new SQLiteAsyncConnection(TestSetup.TempFile("worklist.db3"));
            // Only these two tables are created, and the tests read both back directly.
            await _db.CreateTablesAsync<SyncAction, Patient>();
            _repo = new RepoService(_db);
            // Registered before the CredentialService below is made, since it takes the repository
            // from the container when constructed.
            FreshIOC.Container.Register<IRepoService<SQLiteAsyncConnection>>(_repo);
            var creds = new CredentialService { AccountName = "tests-" + Guid.NewGuid(), UseUserTable = true };
            var comms = new WebApiCommsService(_repo, creds, null, "1", TestSetup.Server + "/comms/");
            _sync = new SyncDataProvider(comms, _repo, creds);
            FreshIOC.Container.Register<ICredentialService>(creds);
            FreshIOC.Container.Register<IWebApiComms>(comms);
            FreshIOC.Container.Register<ISyncDataProvider<SyncAction>>(_sync);
            FreshIOC.Container.Register<ISelectedUser>(new SelectedUser());
            FreshIOC.Container.Register<IFileProvider>(null);
            FreshIOC.Container.Register<IMobileHelper>(null);
            await new SetupCustomUploadSyncActions().Run();
        }

        public async Task DisposeAsync()
        {
            // Each registration from InitializeAsync is removed so the next test class starts
            // without them; the database is closed last.
            FreshIOC.Container.Unregister<IRepoService<SQLiteAsyncConnection>>();
            FreshIOC.Container.Unregister<ICredentialService>();
            FreshIOC.Container.Unregister<IWebApiComms>();
            FreshIOC.Container.Unregister<ISyncDataProvider<SyncAction>>();
            FreshIOC.Container.Unregister<ISelectedUser>();
            FreshIOC.Container.Unregister<IFileProvider>();
            FreshIOC.Container.Unregister<IMobileHelper>();
            await _db.CloseAsync();
        }

        // worklist.xlsx as another client on the network sees it: read it (or delete it) over SMB.
        internal static IXLWorksheet OnShare(bool delete = false)
        {
            var client = new SMB2Client();
            // The SMB host is the host part of the server URL, reached by direct TCP rather than
            // over NetBIOS.
            Assert.True(client.Connect(IPAddress.Parse(new Uri(TestSetup.Server).Host), SMBTransportType.DirectTCPTransport));
            try
            {
                Assert.Equal(NTStatus.STATUS_SUCCESS, client.Login("", "dorvelor", "dorvelor"));
                var share = client.TreeConnect("DCMWL", out var status);
                Assert.Equal(NTStatus.STATUS_SUCCESS, status);
                // FILE_OPEN only opens an existing file, so status is not success when the file is
                // absent; read and delete access are both asked for so one open serves both modes.
                status = share.CreateFile(out var handle, out _, "worklist.xlsx", AccessMask.GENERIC_READ | AccessMask.DELETE, 0,
                    ShareAccess.Read | ShareAccess.Write | ShareAccess.Delete, CreateDisposition.FILE_OPEN, CreateOptions.FILE_NON_DIRECTORY_FILE, null);
                if (delete)
                {
                    // A missing file is fine here: the caller only needs no old file left behind.
                    if (status == NTStatus.STATUS_SUCCESS)
                    {
                        // DeletePending marks the file, and it is removed when the handle is
                        // closed.
                        share.SetFileInformation(handle, new FileDispositionInformation { DeletePending = true });
                        share.CloseFile(handle);
                    }
                    return null;
                }
                Assert.Equal(NTStatus.STATUS_SUCCESS, status);
                var content = new MemoryStream();
                // Reads chunks of at most MaxReadSize at offset content.Length, stopping at the
                // first non-success status or an empty read.
                while (share.ReadFile(out var data, handle, content.Length, (int)client.MaxReadSize) == NTStatus.STATUS_SUCCESS && data.Length > 0)
                    content.Write(data, 0, data.Length);
                share.CloseFile(handle);
                // Rewound so ClosedXML reads the workbook from its start.
                content.Position = 0;
                return new XLWorkbook(content).Worksheet(1);
            }
            finally { client.Disconnect(); }
        }

        /// <summary>
        /// The first ten cells of the single row whose column A equals the id; Single throws when
        /// no row or several rows match, so a duplicated export fails the test.
        /// </summary>
        static string[] Row(IXLWorksheet sheet, string patientId) =>
            Enumerable.Range(1, 10).Select(c => sheet.RowsUsed().Single(r => r.Cell(1).GetString() == patientId).Cell(c).GetString()).ToArray();

        // A command of the Samba settings page, with these values entered on it.
        static Command SambaSettingsCommand(string command, params (string Name, object Value)[] entries)
        {
            // Found by name and resolved from the container, so its dependencies come from the
            // registrations above.
            var type = typeof(SetupCustomUploadSyncActions).Assembly.GetType("DorveLor.Core.PageModels.SambaSettingsPageModel");
            var model = FreshIOC.Container.Resolve(type);
            foreach (var (name, value) in entries)
                type.GetProperty(name).SetValue(model, value);
            // The command is returned unexecuted, with the entered values already set on the
            // model.
            return (Command)type.GetProperty(command).GetValue(model);
        }

        // The share's settings as the Samba settings page saves them.
        static async Task SaveSambaSettings(string password)
        {
            var toasts = UserDialogs.Toasts.Count;
            SambaSettingsCommand("SaveCommand", ("AnonymousLogin", false), ("Username", "dorvelor"), ("Password", password), ("EnableLocalApi", false)).Execute(null);
            // Execute is not awaited; polls every 50 ms for up to 10 seconds until a new toast
            // appears, and returns without failing if none does.
            for (var end = DateTime.Now.AddSeconds(10); UserDialogs.Toasts.Count == toasts && DateTime.Now < end; await Task.Delay(50)) { }
        }

        // The first export of the day starts the file from the template.
        [Fact]
        public async Task SavedPatientsWorklistActionWritesTheirRowOnTheShare()
        {
            await SaveSambaSettings("dorvelor");
            // The password is kept in secure storage, not with the plain preferences.
            Assert.Null(Preferences.Get("Samba_Password", (string)null));
            // Any file left by an earlier run is deleted, so this export has to create it.
            OnShare(delete: true);
            // A fresh eight-character suffix keeps this patient's row distinct from rows of
            // earlier runs.
            var publicId = "W" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var patient = new Patient { Id = Guid.NewGuid(), FirstName = "Anna", LastName = "Smith", PublicIdentifier = publicId,
                Gender = Repository.Constants.PersonGenders.Female, DOB = new DateTime(1990, 4, 5) };
            await _db.InsertAsync(patient);
            // As ProfileBuilderPageModel.CreateModalityPatientTT queues it.
            await _repo.Insert(new SyncAction { CustomSyncType = "TTExcelModality", AffectedId = patient.Id, FromBroker = false, ExtraData = "Patient",
                Priority = 2, AllowInfiniteRetries = true, AllowOffline = true }, false, false);

            await _sync.SyncData();

            var action = await _db.Table<SyncAction>().FirstAsync();
            Assert.True(action.Processed, action.ErrorResponse);
            // The expected column A value is the public identifier twice, joined by a hyphen, e.g.
            // Wab12cd34-Wab12cd34.
            var id = publicId + "-" + publicId;
            // Name as Last^First, gender F, birth date and today's date as MM/dd/yyyy.
            Assert.Equal(new[] { id, "", "Smith^Anna", "F", "04/05/1990", "", DateTime.Now.ToString("MM/dd/yyyy"), "Chest", "", "SPOrder" },
                Row(OnShare(), id));
        }

        [Fact]
        public async Task WorklistActionForAMissingPatientFailsAndStaysQueued()
        {
            await SaveSambaSettings("dorvelor");
            // AffectedId is a new Guid with no Patient row behind it.
            await _repo.Insert(new SyncAction { CustomSyncType = "TTExcelModality", AffectedId = Guid.NewGuid(), ExtraData = "Patient", Priority = 2, AllowOffline = true }, false, false);

            await _sync.SyncData();

            var action = await _db.Table<SyncAction>().FirstAsync();
            // The failed action stays in the table unprocessed, carrying its error text.
            Assert.False(action.Processed);
            Assert.Contains("Patient not found", action.ErrorResponse);
        }

        // The Samba settings page's Test button writes a test patient with the settings on screen.
        [Theory]
        [InlineData("dorvelor", "Test populated")]
        [InlineData("wrong-password", "Authentication failed using  | dorvelor")]
        public async Task SambaSettingsTestConnectsOnlyWithTheRightPassword(string password, string expectedTitle)
        {
            // The test command takes every connection value from the page itself, not from saved
            // settings.
            SambaSettingsCommand("TestCommand", ("IPAddress", new Uri(TestSetup.Server).Host), ("ShareLocation", "DCMWL"), ("AnonymousLogin", false),
                ("DomainName", ""), ("Username", "dorvelor"), ("Password", password), ("ClearfileDaily", true)).Execute(null);

            (await TestSetup.Dialog(expectedTitle)).Answer("Ok");
            // Only the right password is expected to write the test patient, looked up by its
            // fixed identifier; the third cell holds its name.
            if (password == "dorvelor")
                Assert.Equal("Patient^Test", Row(OnShare(), "8806025011089")[2]);
        }
    }
}
