/*
 * Wires the app's services into the IoC containers at startup. Run calls SetupIOC, which opens or
 * reuses the SQLite connection. The first time an unencrypted database file is found, it moves
 * that file into an encrypted SQLCipher file. SetupIOC then resolves the repository, credential,
 * web API and sync services, or creates and registers all four if any is missing. Next it
 * registers the selected-user holder, app repository, shell container, pattern validator, media
 * provider and connectivity monitor, and hooks sync and comms events. Any exception is reported to
 * App Center and swallowed, so services after the failing step stay unregistered.
 */
using Acr.UserDialogs;
using FreshMvvm;
using FreshTinyIoC;
using CYVOVAN.Core.Models.Mobile;
using DorveLor.Bootstrap.Constants;
using DorveLor.Core.Navigation.Containers;
using DorveLor.Core.Providers;
using DorveLor.Core.Providers.Interfaces;
using DorveLor.Providers;
using DorveLor.Providers.Interfaces;
using Torretec.Common;
using Torretec.Common.Media;
using Torretec.Common.Models;
using Torretec.Common.Models.Interfaces;
using Torretec.Common.PushNotifications;
using Torretec.Common.Repo;
using Torretec.Common.Sync;
using Torretec.Interfaces;
using Torretec.Interfaces.Strategy;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.LocalNotifications;
using Plugin.Media.Abstractions;
using Repository;
using Repository.Models.ViewModels;
using SQLite;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Torretec.Common.WebApiCommsService;


namespace DorveLor.Bootstrap
{
    public class SetupContainer : IStrategy
    {
        /// <summary>
        /// Key used both to attach the encrypted file during migration and to open it afterwards;
        /// the two uses must match or the migrated file cannot be read.
        /// </summary>
        private const string _password = "<database-encryption-key>";
        private const string _dbName = "sc.db3";
        private const string _enryptedDbName = "sc_sec.db3";

        #region Strategy members
        public object Parameter { get; set; }
        public object Result { get; private set; }
		public Task Run(bool backgroundInit = false)
		{
			SetupIOC(backgroundInit);
			SetupMappings();
			return Task.FromResult(true);
		}
        #endregion
        #region Private settings
        private void SetupMappings()
        {
        }
        private void SetupIOC(bool background)
        {
            SQLiteAsyncConnection myDatabase = null;

            try
            {
                // A failed resolve is ignored and leaves myDatabase null, which makes the block
                // below open a new connection.
                myDatabase = FreshTinyIoCContainer.Current.Resolve<SQLiteAsyncConnection>();
            }
            catch
            {

            }
            try
            {
                if (myDatabase == null)
				{
					var encriptedDbExists = File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), _enryptedDbName));
					var oldDbExists = File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), _dbName));
					// Migration runs only when the plain file exists and the encrypted one does
					// not. Example: with sc.db3 present and no sc_sec.db3 it exports; once done,
					// sc.db3 is deleted, so later starts skip this.
					var shouldUpgrade = !encriptedDbExists && oldDbExists;
					if (shouldUpgrade)
					{					
						var connection = new SQLiteConnection(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), _dbName), true);

						try
						{
							connection.Execute($"ATTACH DATABASE '{Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), _enryptedDbName)}' AS encrypted KEY '{_password}';");
							connection.ExecuteScalar<object>("SELECT sqlcipher_export('encrypted');");
							connection.Execute("DETACH DATABASE encrypted;");
						}
						catch
						{
							// Removes the partial encrypted file so the migration runs again next start.
							connection.Close();
							File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), _enryptedDbName));
							// Rethrowing sends the failure to the outer catch, so no connection is
							// registered and the rest of setup is skipped for this start.
							throw;
						}

						connection.Close();
						// The plain file is deleted only after a successful export. A stop before
						// this line leaves both files, and the next start then opens the encrypted
						// one without migrating.
						File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), _dbName));

					}

					// ReadWrite with Create opens the encrypted file or creates it empty when
					// missing; FullMutex serialises access across threads; true stores DateTime
					// values as ticks, matching the migration connection.
					var connectionStr = new SQLiteConnectionString(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), _enryptedDbName), SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.FullMutex | SQLiteOpenFlags.Create, true, _password);


					var scopedConnection = new SQLiteAsyncConnection(connectionStr);
					scopedConnection.EnableWriteAheadLoggingAsync();
					FreshMvvm.FreshIOC.Container.Register(scopedConnection);
				}
                myDatabase = FreshMvvm.FreshIOC.Container.Resolve<SQLiteAsyncConnection>();

				IRepoService<SQLiteAsyncConnection> repo = null;
				ICredentialService _creds = null;
				ISyncDataProvider<SyncAction> _sync = null;
				IWebApiComms _comms = null;
                // If any of the four resolves throws, all four are created anew in the catch,
                // including any that had resolved.
                try
                {
					repo = FreshTinyIoCContainer.Current.Resolve<IRepoService<SQLiteAsyncConnection>>();
					_creds = FreshTinyIoCContainer.Current.Resolve<ICredentialService>();
					_sync = FreshTinyIoCContainer.Current.Resolve<ISyncDataProvider<SyncAction>>();
					_comms = FreshTinyIoCContainer.Current.Resolve<IWebApiComms>();

				}
                catch (Exception e)
                {
					
					repo = new RepoService(myDatabase);
					FreshMvvm.FreshIOC.Container.Register<IRepoService<SQLiteAsyncConnection>>(repo);
					_creds = new CredentialService() { AccountName = Constants.Constants.Config.AppName, UseUserTable = true };

					FreshMvvm.FreshIOC.Container.Register<ICredentialService>(_creds);
					_comms = new WebApiCommsService(repo,
						_creds,
						FreshMvvm.FreshIOC.Container.Resolve<IMobileHelper>(),
						AppInfo.BuildString,
						Environment.GetEnvironmentVariable("DORVELOR_SERVER") is string server ? server + "/comms/" : "https://comms-service.example/");
					// The DORVELOR_SERVER variable drives both endpoints: its value plus /comms/
					// becomes the web API base, and only its host name becomes the broker
					// location. Without it, built-in defaults are used.
					MessageBrokerImplementation.BrokerLocation = Environment.GetEnvironmentVariable("DORVELOR_SERVER") is string broker ? new Uri(broker).Host : "comms-service.example";

					FreshMvvm.FreshIOC.Container.Register<IWebApiComms>(_comms);
					_sync = new Torretec.Common.Sync.SyncDataProvider(_comms, repo, _creds);
					_sync.BlockTillAppIsLoaded = true;
					FreshMvvm.FreshIOC.Container.Register(_sync);
				}

				var selectedUser = new SelectedUser();
				FreshTinyIoCContainer.Current.Register<ISelectedUser>(selectedUser);
				var cyvovanRepo=new CyvovanRepo(_creds, _comms, repo,selectedUser);
				FreshMvvm.FreshIOC.Container.Register<ICyvovanRepo>(cyvovanRepo);
                var shellMaster = new ShellMasterDetailContainer();
                FreshMvvm.FreshIOC.Container.Register<IShellMasterDetailContainer>(shellMaster);
				var patternValidator = new PatternValidator();
				FreshMvvm.FreshIOC.Container.Register<IPatternValidator>(patternValidator);
                var mediaProvider = new MediaProvider();
                // iOS records at medium quality and other platforms at low; compression is 40 on
                // both.
                if (Device.RuntimePlatform == Device.iOS)
				{

					mediaProvider.VideoQuality = VideoQuality.Medium;
					mediaProvider.VideoCompression = 40;
				}
				else
				{
					mediaProvider.VideoQuality = VideoQuality.Low;
					mediaProvider.VideoCompression = 40;
				}
				FreshTinyIoCContainer.Current.Register<IMediaProvider>(mediaProvider);

				var ppc = new PatientPractitionerConnectivity();
				ppc.OnPatientOffline += PatientPractitionerConnectivityHandler_OnPatientOffline;
				ppc.OnPatientOnline += PatientPractitionerConnectivityHandler_OnPatientOnline;
				FreshTinyIoCContainer.Current.Register<IPatientPractitionerConnectivity>(ppc);

				_sync.OnError += Sync_OnError;
				_comms.OnError += Coms_OnError;
				_comms.OnCallFail += Coms_OnCallFail;

				// Called for each downloaded Consultation. It always returns true, and the
				// main-thread work below is only queued, so that work may run after the visitor
				// has returned.
				_sync.RegisterActionDownloadCompleteVisitor(nameof(Consultation), async (o) =>
				{

					var rec = o as Consultation;
					// Ignores any consultation other than the selected one, and ignores every
					// consultation when none is selected.
					if (rec.Id != selectedUser.ConsultationId || selectedUser.ConsultationId == null) return true;

					Device.BeginInvokeOnMainThread(async () =>
					{
						// The listed workflows tell subscribers the selected consultation is
						// ready. About instead queues a FullConsultation sync for this
						// consultation, grouped and keyed by its id. Other workflows do nothing.
						switch ((WorkFlows) rec.WorkFlowId)
						{
							case WorkFlows.TestResultsNonCardiac:
							case WorkFlows.DispensingRx:
							case WorkFlows.Educational:
							case WorkFlows.RecheckElectrocardiography:
							case WorkFlows.GpSelfServe:
							case WorkFlows.ChronicResso:
							case WorkFlows.AcuteMentalHealth:
								MessagingCenter.Instance.Send("PatientSelectedMessage", "SelectedConsultation",
									new SelectedConsultationModel(selectedUser.SelectedPersonId, selectedUser.ConsultationId.Value));
								break;
							case WorkFlows.About:
								await repo.Insert(new SyncAction(typeof(Consultation), Constants.Constants.CustomSyncActions.FullConsultation)
								{
									GroupingId = rec.Id,
									AffectedId = rec.Id
								}, false, true);
								break;
							default:
								break;
						}
					});
					return true;
				});
			}

            catch (Exception error)
            {               
                Crashes.TrackError(error);
            }
        }

        private void PatientPractitionerConnectivityHandler_OnPatientOffline(object sender, object e)
		{
			// The same id, 906, is passed to Cancel when the patient comes back online, so both
			// handlers must keep it in step.
			Plugin.LocalNotifications.CrossLocalNotifications.Current.Show("Working offline", "Connection could not be established. All changes are saved and will be synced when a connection is available", 906);
		}
        private void PatientPractitionerConnectivityHandler_OnPatientOnline(object sender, object e)
        {
            Plugin.LocalNotifications.CrossLocalNotifications.Current.Cancel(906);
        }
        private void Coms_OnCallFail(object sender, object e)
        {
        }

        private void Coms_OnError(object sender, object e)
        {
        }

        private void Sync_OnError(object sender, object e)
        {
        }
        #endregion
    }
}
