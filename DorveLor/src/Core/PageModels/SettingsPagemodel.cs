/*
 * Backs a settings screen with bindable visibility flags and commands that open other pages,
 * request full or partial data resyncs, test whether the API is reachable, export a sample
 * spreadsheet, upload local tables for review, clear or count cached data, and generate bulk test
 * records. The constructor stores the injected services in fields, and the commands read those
 * fields when they run; the video and spreadsheet commands instead resolve their service from the
 * IoC container at that moment. Resync requests and NAPPI downloads both insert SyncAction rows
 * into the repository first, and then either the sync service or background sync processes them.
 * The Resync command only reaches ResyncConfirmation after a confirmation and, for one project, a
 * date-derived authorization code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Torretec.Interfaces;
using Repository.Models.ViewModels;
using CYVOVAN.Core.Models.Mobile;
using Acr.UserDialogs;
using Plugin.Connectivity;
using Torretec.Common.FormBuilder.PageModels;
using Telerik.Windows.Documents.Spreadsheet.Model;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders;
using System.IO;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using Xamarin.Essentials;
using System.Collections;
using static DorveLor.Bootstrap.Constants.Constants;
using Torretec.Common.Sync;
using Repository;
using FreshMvvm;
using SQLite;

namespace DorveLor.Core.PageModels
{
    /// <summary>
    /// Page model for the settings view. Each flag property raises change notification only when
    /// its value actually changes. Each command getter builds a new Command every time it is read,
    /// so a binding holds whichever instance it read last.
    /// </summary>
    class SettingsPageModel : FreshMvvm.FreshBasePageModel
    {
        IShellMasterDetailContainer _shell;
        IRepoService<SQLiteAsyncConnection> _repo;
        IWebApiComms _webApi;
        ICredentialService _cred;
        IAudioService _audio;
        IFileProvider _fileProvider;
        IMobileHelper _mobileHelper;
        DorveLor.Providers.Interfaces.ISelectedUser _selectedUser;
        ISyncDataProvider<SyncAction> _sync;

        /// <summary>
        /// Keeps the repository, file provider, mobile helper, credential, selected-user, web API
        /// and sync services for the commands below. _shell and _audio are not assigned here.
        /// </summary>
        public SettingsPageModel(IWebApiComms webApi, IRepoService<SQLiteAsyncConnection> repo, ICredentialService cred, IFileProvider fileProvider, IMobileHelper mobileHelper, DorveLor.Providers.Interfaces.ISelectedUser selectedUser, ISyncDataProvider<SyncAction> sync)
        {
            _repo = repo;
            _fileProvider = fileProvider;
            _mobileHelper = mobileHelper;
            _cred = cred;
            _selectedUser = selectedUser;
            _webApi = webApi;
            _sync = sync;
        }

        /// <summary>
        /// Runs each time the view appears, after the base class has handled the event.
        /// </summary>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            // The clear-cache option is only turned on for apps that are not the patient app.
            // Nothing in this class sets it back to false, so it stays visible once shown.
            if (!_selectedUser.IsPatientApp)
                ShowClearCache = true;

            // The NAPPI resync flag is copied from the project setting inside Task.Run. The
            // assignment, and the PropertyChanged it may raise, therefore happen on a thread-pool
            // thread rather than the UI thread.
            Task.Run(async () =>
            {
                ShowNappiResync = ProjectSpecificSettings.DownloadNappiCodes;
            });
        }



        /// <summary>
        /// Backing field for DebugMode; it starts false and is only changed through the property.
        /// </summary>
        bool _DebugMode;
        public bool DebugMode
        {
            get
            {
                return _DebugMode;
            }
            set
            {
                // Returning early on an equal value avoids raising PropertyChanged when nothing
                // has changed.
                if (_DebugMode == value)
                    return;

                _DebugMode = value;
                RaisePropertyChanged();
            }
        }


        /// <summary>
        /// Backing field for ShowNappiResync, which ViewIsAppearing sets from
        /// ProjectSpecificSettings.DownloadNappiCodes.
        /// </summary>
        bool _ShowNappiResync;
        public bool ShowNappiResync
        {
            get
            {
                return _ShowNappiResync;
            }
            set
            {
                if (_ShowNappiResync == value)
                    return;

                _ShowNappiResync = value;
                RaisePropertyChanged();
            }
        }


        /// <summary>
        /// Backing field for ShowClearCache; it starts false and ViewIsAppearing turns it on for
        /// apps that are not the patient app.
        /// </summary>
        bool _ShowClearCache;
        public bool ShowClearCache
        {
            get
            {
                return _ShowClearCache;
            }
            set
            {
                if (_ShowClearCache == value)
                    return;

                _ShowClearCache = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Starts true, so the Samba settings entry is visible unless the property is set to false.
        /// </summary>
        bool _ShowSambaSettings = true;
        public bool ShowSambaSettings
        {
            get
            {
                return _ShowSambaSettings;
            }
            set
            {
                if (_ShowSambaSettings == value)
                    return;

                _ShowSambaSettings = value;
                RaisePropertyChanged();
            }
        }

        public Command SyncActionsCommand
        {
            get
            {
                // The second argument to PushPageModel is true here and in the other navigation
                // commands.
                return new Command(async () =>
                {
                    await CoreMethods.PushPageModel<SyncActionsPageModel>(true);
                });
            }
        }

        public Command NotificationsCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await CoreMethods.PushPageModel<NotificationsViewModel>(true);
                });
            }
        }

        public Command VideoCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await CoreMethods.PushPageModel<VideoPageModel>(true);
                });
            }
        }


        public Command VideoCommand2
        {
            get
            {
                return new Command(() =>
                {

                    // The provider is resolved and started inside BeginInvokeOnMainThread, so the
                    // call starts on the UI thread. It is initialised with a fixed identifier and
                    // marked as a video consultation before Start is called.
                    Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                    {
                        var callService = FreshIOC.Container.Resolve<IVideoCallProvider>();
                        callService.Initialise("Test123");
                        callService.IsVideoConsultation = true;
                        callService.Start();

                    });
                });
            }
        }

        public Command Resync
        {
            get
            {
                return new Command(async () =>
                {
                    // The user must confirm first; choosing Cancel ends the command without doing
                    // anything.
                    var confirm = await UserDialogs.Instance.ConfirmAsync("Resync metadata should only be necessary when instructed to do so. It is not necessary to do this on a daily basis", "Confirm resync", "Confirm", "Cancel");
                    if (confirm)
                    {
                        // For this one project id the resync also needs an authorization code.
                        // Every other project goes straight to ResyncConfirmation.
                        if (App.SelectedProjectId == new Guid("647289E7-E319-4897-AA90-A007941B7C69"))
                        {
                            var authPrompt = await UserDialogs.Instance.PromptAsync("Please enter the authorization code", "Authorization code required");
                            // If the user cancels the code prompt, nothing happens and no message
                            // is shown.
                            if (authPrompt.Ok)
                            {
                                // Execute(null) runs a freshly built ResyncConfirmation command.
                                // Its async work is not awaited here, so this command finishes
                                // before the resync does.
                                if (IsValidAuthCode(authPrompt.Value))
                                    ResyncConfirmation.Execute(null);
                                else
                                    UserDialogs.Instance.Alert("Authorization code is invalid");
                            }

                        }
                        else
                            ResyncConfirmation.Execute(null);
                    }
                });
            }
        }

        /// <summary>
        /// Compares the entered value with the code computed for the current local date.
        /// </summary>
        bool IsValidAuthCode(string value)
        {
            // The TryParse result is ignored. Input that is not a number leaves number at 0, and
            // it never matches, because the date's digit sum is always at least 1 (the day and
            // month each contain a nonzero digit).
            int.TryParse(value, out var number);
            var calc = CalcAuthCode();
            return calc == number;
        }

        /// <summary>
        /// Builds the authorization code from today's local date, formatted as eight digits (year,
        /// month, day).
        /// </summary>
        int CalcAuthCode()
        {
            var today = DateTime.Now.ToString("yyyyMMdd");

            int total = 0;
            // Adds up the digits one by one. For example, if the eight digits sum to 19, the user
            // must enter 19. The code changes at local midnight, so a value worked out the day
            // before no longer matches.
            foreach (char c in today)
            {
                int digit;
                if (int.TryParse(c.ToString(), out digit))
                    total += digit;
            }

            return total;
        }

        public Command ResyncConfirmation
        {
            get
            {
                return new Command(async () =>
                {
                    // Checks that the services API host answers on port 80 within a 5000 ms
                    // timeout before anything is queued.
                    if (await CrossConnectivity.Current.IsRemoteReachable(Torretec.Common.TokenClientService.Configuration.ServicesApi, 80, 5000))
                    {
                        // A sync action of type InitialSync, marked as coming from the broker,
                        // stands for the full resync request.
                        var sync = new SyncAction
                        {
                            FromBroker = true,
                            MobileDbType = "InitialSync",
                            Type = "InitialSync"
                        };
                        try
                        {
                            // The action is stored before the sync service runs it. If Insert
                            // throws, DoSyncAction is skipped and the failure message is shown
                            // instead.
                            await _repo.Insert(sync);
                            await _sync.DoSyncAction(sync);
                            UserDialogs.Instance.Toast("Resync Requested...");
                        }
                        catch (Exception ex)
                        {
                            UserDialogs.Instance.Alert(ex.Message, "Resync Failed");
                        }
                    }
                    else
                    {
                        // When the API is unreachable, the message depends on general
                        // connectivity, so the user can tell having no internet apart from the API
                        // itself being unreachable.
                        if (!CrossConnectivity.Current.IsConnected)
                            UserDialogs.Instance.Alert("You do not have internet access to be able to resync", default, default);
                        else
                            UserDialogs.Instance.Alert("You do have internet access but are unable to access the API to do a resync", default, default);
                    }
                });
            }
        }

        public Command ConnectionTest
        {
            get
            {
                return new Command(async () =>
                {
                    // Uses the same host, port 80 and 5000 ms timeout as ResyncConfirmation, so a
                    // successful test means a resync could at least reach the API.
                    var connectionAvail = await CrossConnectivity.Current.IsRemoteReachable(Torretec.Common.TokenClientService.Configuration.ServicesApi, 80, 5000);
                    if (connectionAvail)
                        UserDialogs.Instance.Alert("Connection test successfull", "Success", default);
                    else
                        UserDialogs.Instance.Alert("Connection test failed", "Failed", default);
                });
            }
        }

        public Command ResyncNappiCodes
        {
            get
            {
                return new Command(async () =>
                {
                    //Queue NAPPI re-Download
                    await _repo.Insert(new SyncAction(typeof(CYVOVAN.Core.Models.Mobile.MedicineCategory), Bootstrap.Constants.Constants.CustomSyncActions.MedicineCategoryBatchingCount) { GroupingId = Guid.NewGuid(), AdditionalData = new Dictionary<string, object> { { "What", nameof(CYVOVAN.Core.Models.Mobile.MedicineCategory) } } });
                    // The medicine actions are queued after the category actions. Each insert gets
                    // its own new GroupingId, and each uses its batching-count constant; only the
                    // category action carries the AdditionalData entry naming its type.
                    await _repo.Insert(new SyncAction(typeof(CYVOVAN.Core.Models.Mobile.Medicine), Bootstrap.Constants.Constants.CustomSyncActions.MedicineBatchingCount) { GroupingId = Guid.NewGuid() });

                    //Trigger syncing queue as one
                    _repo.TriggerBackgroundSync();

                    // The toast appears right after background sync is triggered. The download
                    // itself carries on afterwards, and its progress is not reported here.
                    UserDialogs.Instance.Toast("NAPPI codes will downloaded in the background...");
                });
            }
        }


        public Command TestExcel
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        // Builds a workbook with a single worksheet and writes the text "Test"
                        // into the cell at indices 1,1.
                        var workbook = new Telerik.Windows.Documents.Spreadsheet.Model.Workbook();
                        var sheet = workbook.Worksheets.Add();
                        var cell = sheet.Cells[1, 1];
                        cell.SetValue("Test");


                        // Exports the workbook as XLSX into memory, so the bytes exist before any
                        // file is written.
                        var provider = new Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx.XlsxFormatProvider();
                        byte[] fileContents;
                        using (MemoryStream output = new MemoryStream())
                        {
                            provider.Export(workbook, output);
                            fileContents = output.ToArray();
                        }


                        // Resolves the file provider from the container at run time rather than
                        // using the injected _fileProvider.
                        var dep = FreshTinyIoC.FreshTinyIoCContainer.Current.Resolve<IFileProvider>();
                        //Save file
                        var path = await dep.SaveFileToAppFolder(fileContents, $"{Guid.NewGuid()}.xlsx");
                        // Opens the saved file with the platform launcher, using the path returned
                        // by SaveFileToAppFolder. The file name is a new GUID, so each run creates
                        // a separate file.
                        await Launcher.OpenAsync(new OpenFileRequest
                        {
                            File = new ReadOnlyFile(path)
                        });


                    }
                    catch (Exception e)
                    {
                        // Shows the exception type, its message and any inner exception message.
                        // If there is no inner exception, the part after the colon is empty.
                        UserDialogs.Instance.Alert(e.GetType().ToString() + " - " + e.Message + " : " + e.InnerException?.Message);
                    }
                });
            }
        }

        public Command SambaSettingsCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        // Navigation is wrapped in try/catch so that a failure to build or push
                        // the Samba page shows an alert.
                        await CoreMethods.PushPageModel<SambaSettingsPageModel>(true);

                    }
                    catch (Exception e)
                    {
                        UserDialogs.Instance.Alert(e.GetType().ToString() + " - " + e.Message + " : " + e.InnerException?.Message);
                    }
                });
            }
        }

        public Command SendDataForReview
        {
            get
            {
                return new Command(async () =>
                {
                    // Asks for confirmation because the upload below reads and sends whole tables.
                    var conf = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig
                    {
                        Title = "Long process",
                        Message = "Please only use this feature if it was requested",
                    });

                    if (conf)
                    {
                        try
                        {
                            UserDialogs.Instance.ShowLoading("Loading...");

                            // Each request reads an entire local table into memory with
                            // ToListAsync and sends it tagged with the table name and the current
                            // user. The nine uploads run one after another; if one throws, the
                            // later tables are not sent and the catch block reports the error.
                            var res = await _webApi.SendUserDebugRequest(new Torretec.Common.Models.UserDebugRequest { Id = Guid.NewGuid(), Datas = await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.Patient>().ToListAsync(), Datestamp = DateTime.Now, RequestDate = DateTime.Now, SqlQuery = "Data for review", SqlParams = "Data for review", TableType = "Patient", UserId = _cred.UserId });
                            var res2 = await _webApi.SendUserDebugRequest(new Torretec.Common.Models.UserDebugRequest { Id = Guid.NewGuid(), Datas = await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.Person>().ToListAsync(), Datestamp = DateTime.Now, RequestDate = DateTime.Now, SqlQuery = "Data for review", SqlParams = "Data for review", TableType = "Person", UserId = _cred.UserId });
                            var res3 = await _webApi.SendUserDebugRequest(new Torretec.Common.Models.UserDebugRequest { Id = Guid.NewGuid(), Datas = await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.Consultation>().ToListAsync(), Datestamp = DateTime.Now, RequestDate = DateTime.Now, SqlQuery = "Data for review", SqlParams = "Data for review", TableType = "Consultation", UserId = _cred.UserId });
                            var res4 = await _webApi.SendUserDebugRequest(new Torretec.Common.Models.UserDebugRequest { Id = Guid.NewGuid(), Datas = await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.QuestionnaireGroupAnswer>().ToListAsync(), Datestamp = DateTime.Now, RequestDate = DateTime.Now, SqlQuery = "Data for review", SqlParams = "Data for review", TableType = "QuestionnaireGroupAnswer", UserId = _cred.UserId });
                            var res5 = await _webApi.SendUserDebugRequest(new Torretec.Common.Models.UserDebugRequest { Id = Guid.NewGuid(), Datas = await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.QuestionnaireItemPropertyItemAnswer>().ToListAsync(), Datestamp = DateTime.Now, RequestDate = DateTime.Now, SqlQuery = "Data for review", SqlParams = "Data for review", TableType = "QuestionnaireItemPropertyItemAnswer", UserId = _cred.UserId });
                            var res6 = await _webApi.SendUserDebugRequest(new Torretec.Common.Models.UserDebugRequest { Id = Guid.NewGuid(), Datas = await _repo.Database.Table<Torretec.Common.Sync.SyncAction>().ToListAsync(), Datestamp = DateTime.Now, RequestDate = DateTime.Now, SqlQuery = "Data for review", SqlParams = "Data for review", TableType = "SyncAction", UserId = _cred.UserId });
                            var res7 = await _webApi.SendUserDebugRequest(new Torretec.Common.Models.UserDebugRequest { Id = Guid.NewGuid(), Datas = await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.Address>().ToListAsync(), Datestamp = DateTime.Now, RequestDate = DateTime.Now, SqlQuery = "Data for review", SqlParams = "Data for review", TableType = "Address", UserId = _cred.UserId });
                            var res8 = await _webApi.SendUserDebugRequest(new Torretec.Common.Models.UserDebugRequest { Id = Guid.NewGuid(), Datas = await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.ContactDetail>().ToListAsync(), Datestamp = DateTime.Now, RequestDate = DateTime.Now, SqlQuery = "Data for review", SqlParams = "Data for review", TableType = "ContactDetail", UserId = _cred.UserId });
                            var res9 = await _webApi.SendUserDebugRequest(new Torretec.Common.Models.UserDebugRequest { Id = Guid.NewGuid(), Datas = await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.NextOfKin>().ToListAsync(), Datestamp = DateTime.Now, RequestDate = DateTime.Now, SqlQuery = "Data for review", SqlParams = "Data for review", TableType = "NextOfKin", UserId = _cred.UserId });

                            // The report lists each table with its response converted to a string,
                            // in the same order the tables were sent.
                            System.Text.StringBuilder sb = new System.Text.StringBuilder();
                            sb.AppendLine("Patients: " + res);
                            sb.AppendLine("Person: " + res2);
                            sb.AppendLine("Consultation: " + res3);
                            sb.AppendLine("QuestionnaireGroupAnswer: " + res4);
                            sb.AppendLine("QuestionnaireItemPropertyItemAnswer: " + res5);
                            sb.AppendLine("SyncAction: " + res6);
                            sb.AppendLine("Address: " + res7);
                            sb.AppendLine("ContactDetail: " + res8);
                            sb.AppendLine("NextOfKin: " + res9);

                            // The loading dialog is hidden before the results alert, both here and
                            // in the catch block.
                            UserDialogs.Instance.HideLoading();
                            UserDialogs.Instance.Alert(sb.ToString(), "Results");
                        }
                        catch (Exception ex)
                        {
                            UserDialogs.Instance.HideLoading();
                            UserDialogs.Instance.Alert(ex.Message, "Failed");
                        }
                    }
                });
            }
        }

        public Command ClearCacheCommand
        {
            get
            {
                return new Command(async () =>
                {
                    var res = await UserDialogs.Instance.ConfirmAsync("Are you sure you would like to clear all cached data?", "Confirm Clear data", "Clear", "Cancel");
                    if (res)
                    {
                        try
                        {
                            UserDialogs.Instance.Toast("Clearing, please wait...");
                            // Clears cached data for the current user as of now, then clears
                            // scheduled bookings the same way; the second step only runs if the
                            // first succeeds.
                            var cacheClearResult = await DorveLor.Bootstrap.CacheHelper.ClearCache(_repo, _cred.UserId, DateTime.Now, true);
                            await DorveLor.Bootstrap.CacheHelper.ClearCacheScheduledBooking(_repo, _cred.UserId, DateTime.Now);


                            // The counts come from the result of ClearCache alone;
                            // ClearCacheScheduledBooking returns nothing that is shown.
                            UserDialogs.Instance.Alert($"Patients cleared: {cacheClearResult.PatientCount}. \nConsultations cleared: {cacheClearResult.ConsultationCount}. \nConsultation + extra Related cleared: {cacheClearResult.ConsultationRelated}. \nDocuments cleared: {cacheClearResult.DocumentCount}.", "Clearing Complete!");
                        }
                        catch (Exception ex)
                        {
                            // The whole exception, including its stack trace, is shown as text.
                            UserDialogs.Instance.Alert($"{ex}", "Clearing Failed");
                        }
                    }
                });
            }
        }

        public Command GetDatabaseCountsCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        UserDialogs.Instance.Toast("Calculating..");

                        // Reuses the cache-clear result type only as a holder for the counts, so
                        // the alert can use the same wording as ClearCacheCommand.
                        var cacheClearResult = new DorveLor.Bootstrap.CacheClearResults();
                        cacheClearResult.PatientCount = await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.Patient>().CountAsync();
                        cacheClearResult.ConsultationCount = await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.Consultation>().CountAsync();
                        cacheClearResult.DocumentCount = await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.DigitalCabinetDocument>().CountAsync();
                        // "Consultation + extra Related" here is the number of
                        // QuestionnaireItemPropertyItemAnswer rows.
                        cacheClearResult.ConsultationRelated = await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.QuestionnaireItemPropertyItemAnswer>().CountAsync();

                        UserDialogs.Instance.Alert($"Patients: {cacheClearResult.PatientCount}. \nConsultations: {cacheClearResult.ConsultationCount}. \nConsultation + extra Related: {cacheClearResult.ConsultationRelated}. \nDocuments: {cacheClearResult.DocumentCount}", "Database size");
                    }
                    catch (Exception ex)
                    {
                        UserDialogs.Instance.Alert($"{ex}", "Loading Failed");
                    }

                });
            }
        }
        public Command PopulateTestDataCommand
        {
            get
            {
                return new Command(async () =>
                {
                    var result = await UserDialogs.Instance.PromptAsync(new PromptConfig
                    {
                        InputType = InputType.Number,
                        Message = "Number of test data",
                        OkText = "Generate",
                        Title = "Generate test data"
                    });

                    // Cancelling the prompt, or entering text that does not parse as an integer,
                    // ends the command without creating anything.
                    if (!result.Ok)
                        return;

                    if (!int.TryParse(result.Value, out var number))
                        return;

                    // The stopwatch times the whole generation, and the elapsed time is reported
                    // at the end.
                    System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
                    sw.Start();

                    try
                    {
                        var progress = UserDialogs.Instance.Progress("Adding...");
                        // AddDays(0) leaves the date unchanged, so every record uses the moment
                        // the command started.
                        var date = DateTime.Now.AddDays(0);

                        // Each pass inserts 59 rows: 1 patient, 1 consultation, 5 group answers,
                        // 50 answer items, 1 document and 1 cabinet. Entering 10 therefore inserts
                        // 590 rows. Zero or a negative number skips the loop but still shows and
                        // hides the progress dialog.
                        for (var i = 0; i < number; i++)
                        {
                            // Names, ID number and email are built from random GUIDs with the
                            // dashes removed, so each patient is distinct. Age is set to 18 and
                            // DOB to 18 years before the start date, so the two agree.
                            var patient = new Patient
                            {
                                Id = Guid.NewGuid(),
                                Datestamp = date,
                                FirstName = Guid.NewGuid().ToString().Replace("-", ""),
                                LastName = Guid.NewGuid().ToString().Replace("-", ""),
                                IdentificationTypeId = Repository.Constants.IdentificationTypes.SAId,
                                IdentificationNo = Guid.NewGuid().ToString().Replace("-", ""),
                                Gender = Repository.Constants.PersonGenders.Male,
                                Email = Guid.NewGuid().ToString().Replace("-", "") + "@test.com",
                                PublicIdentifier = Guid.NewGuid().ToString(),
                                Addresses = new List<Address>(),
                                ContactDetails = new List<ContactDetail>(),
                                NextOfKins = new List<NextOfKin>(),
                                PatientAddress = new Address(),
                                PatientAlternativeNumber = new ContactDetail(),
                                PatientFirstNextOfKin = new NextOfKin(),
                                PatientMobileNumber = new ContactDetail(),
                                WorkNumber = new ContactDetail(),
                                HomeNumber = new ContactDetail(),
                                AppId = App.SelectedProjectId,
                                ProjectId = App.SelectedProjectId,
                                Age = 18,
                                DOB = date.AddYears(-18),
                                ServerCreated = true
                            };

                            // The patient is inserted before the consultation so that the
                            // consultation's PatientId refers to a stored row.
                            await _repo.Insert(patient);

                            // The consultation's Datestamp is seven days before its
                            // ConsultationDate. Its project id comes from the Config constant,
                            // while the patient uses App.SelectedProjectId.
                            var consultation = new Consultation
                            {
                                Id = Guid.NewGuid(),
                                Datestamp = date.AddDays(-7),
                                ConsultationDate = date,
                                PatientId = patient.Id,
                                MobileAppProjectId = DorveLor.Bootstrap.Constants.Constants.Config.ProjectId,
                                RequestedById = _cred.UserId,
                                WorkFlowId = 0,
                                ServerCreated = true,
                            };

                            await _repo.Insert(consultation);

                            for (var group = 0; group < 5; group++)
                            {
                                // Each of the five group answers is stored before its ten items,
                                // which refer to it through QuestionnaireGroupAnswerId.
                                var consultationGroupAnswer = new QuestionnaireGroupAnswer
                                {
                                    Id = Guid.NewGuid(),
                                    Datestamp = date,
                                    ConsultationId = consultation.Id,
                                    ServerCreated = true
                                };

                                await _repo.Insert(consultationGroupAnswer);

                                for (var ans = 0; ans < 10; ans++)
                                {
                                    var consultationGroupAnswerItem = new QuestionnaireItemPropertyItemAnswer
                                    {
                                        Id = Guid.NewGuid(),
                                        Datestamp = date,
                                        QuestionnaireGroupAnswerId = consultationGroupAnswer.Id,
                                        ServerCreated = true
                                    };

                                    await _repo.Insert(consultationGroupAnswerItem);
                                }

                            }

                            // The document is inserted before the cabinet entry that points to it
                            // and links it to the consultation through ReferenceId.
                            var digitalCabinetDoc = new DigitalCabinetDocument
                            {
                                Id = Guid.NewGuid(),
                                ServerCreated = true
                            };

                            await _repo.Insert(digitalCabinetDoc);

                            var digitalCabinet = new DigitalCabinet
                            {
                                Id = Guid.NewGuid(),
                                ReferenceId = consultation.Id,
                                ServerCreated = true,
                                DigitalCabinetDocumentId = digitalCabinetDoc.Id
                            };

                            await _repo.Insert(digitalCabinet);


                            // Progress is worked out from i before it is incremented. With number
                            // 4 the values are 0, 25, 50 and 75, so 100 is never shown before the
                            // dialog is hidden.
                            progress.PercentComplete = (int)Math.Round(((i / (double)number) * 100), 0);
                        }

                        progress.Hide();
                        sw.Stop();

                        // Elapsed is shown in TimeSpan's default text format.
                        UserDialogs.Instance.Alert($"Done in {sw.Elapsed}", "Success");
                    }
                    catch (Exception ex)
                    {
                        UserDialogs.Instance.Alert($"{ex}", "Populating Failed");
                    }
                });
            }
        }
    }
}
