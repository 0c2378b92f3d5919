/*
 * Edits and stores the connection settings for an SMB file share and a local HTTP service on port
 * 43561, and lets the user run test operations against them. ViewIsAppearing copies saved values
 * from Xamarin.Essentials Preferences and SecureStorage into bindable properties. SaveCommand
 * writes them back under the same keys. The test commands build a fresh TBExcelModality from the
 * current on-screen values, not the saved ones. Depending on EnableLocalApi, they either call the
 * HTTP endpoints at the configured IP address or work on the share file directly. Each network
 * command sets Loading while it runs, reports the outcome through UserDialogs alerts, and closes
 * its TBExcelModality in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorveLor.Providers.Interfaces;
using DorveLor.Core;
using System.IO;
using Newtonsoft.Json;
using Repository;
using DLToolkit.Forms.Controls;
using Telerik.XamarinForms.DataControls.ListView;
using PCLStorage;
using Plugin.Media;
using FFImageLoading.Forms;
using Acr.UserDialogs;
using FreshMvvm;
using Torretec.Common;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using DorveLor.Core.Controls.Models.Custom;
using DorveLor.Core.PageModels;
using Torretec.Common.FormBuilder;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Torretec.Interfaces;
using SMBLibrary;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using Telerik.Windows.Documents.Spreadsheet.Model;
using Telerik.Windows.Documents.Spreadsheet.Properties;
using OpenXmlFormatProvider = Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx.OpenXmlFormatProvider;

using Telerik.XamarinForms.DataControls.DataForm.PropertyProviders;
using DorveLor.Bootstrap;

namespace DorveLor.Core.PageModels
{
    class SambaSettingsPageModel : FreshMvvm.FreshBasePageModel
    {
        IShellMasterDetailContainer _shell;
        IRepoService<SQLite.SQLiteAsyncConnection> _repo;
        IWebApiComms _webApi;
        ICredentialService _cred;
        IAudioService _audio;
        IFileProvider _fileProvider;
        IMobileHelper _mobileHelper;
        ISelectedUser _selectedUser;
        /// <summary>
        /// The injected services are kept in fields; of these, only _repo (background sync queue)
        /// and _cred (device and user ids for the JSON payload) are read by the commands below.
        /// </summary>
        public SambaSettingsPageModel(IWebApiComms webApi,
            IRepoService<SQLite.SQLiteAsyncConnection> repo,
            ICredentialService cred,
            IFileProvider fileProvider,
            IMobileHelper mobileHelper,
            ISelectedUser selectedUser
            )
        {
            _repo = repo;
            _fileProvider = fileProvider;
            _mobileHelper = mobileHelper;
            _cred = cred;
            _selectedUser = selectedUser;
            _webApi = webApi;
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // Each Preferences.Get passes the property's current value as the default, so a key
            // that was never saved leaves the field initializer's value in place.
            IPAddress = Preferences.Get("Samba_IPAddress", IPAddress);
            ShareLocation = Preferences.Get("Samba_ShareName", ShareLocation);
            AuditShareLocation = Preferences.Get("Samba_AuditShareName", AuditShareLocation);
            AnonymousLogin = Preferences.Get("Samba_AnonymousLogin", AnonymousLogin);
            DomainName = Preferences.Get("Samba_DomainName", DomainName);
            Username = Preferences.Get("Samba_Username", Username);
            // SecureStorage is read first and the plain preference is only a fallback; SaveCommand
            // writes the password to SecureStorage and removes the plain key, so the fallback only
            // finds a value that exists in the plain store alone. The .Result call blocks until
            // the secure read completes.
            Password = SecureStorage.GetAsync("Samba_Password").Result ?? Preferences.Get("Samba_Password", Password);
            ClearfileDaily = Preferences.Get("Samba_ClearfileDaily", ClearfileDaily);
            TimeOutSeconds = Preferences.Get("Samba_TimeOutSeconds", TimeOutSeconds);
            EnableLocalApi = Preferences.Get("EnableLocalApi", EnableLocalApi);
        }

        #region Properties
        private string _ipAddress = Environment.GetEnvironmentVariable("DORVELOR_SERVER") is string server ? new Uri(server).Host : "192.168.1.101";
        public string IPAddress
        {
            get { return _ipAddress; }
            set
            {
                // Setters compare ordinally and return early on an equal value, so PropertyChanged
                // is raised only for a real change; the same pattern is used by every property
                // below.
                if (string.Equals(_ipAddress, value, StringComparison.Ordinal))
                    return;

                _ipAddress = value;
                RaisePropertyChanged(nameof(IPAddress));
            }
        }

        private string _shareName = "DCMWL";

        public string ShareLocation
        {
            get { return _shareName; }
            set
            {
                if (string.Equals(_shareName, value, StringComparison.Ordinal))
                    return;

                _shareName = value;
                RaisePropertyChanged(nameof(ShareLocation));
            }
        }

        private string _auditShareLocation = "PATINFBUP";

        public string AuditShareLocation
        {
            get { return _auditShareLocation; }
            set
            {
                if (string.Equals(_auditShareLocation, value, StringComparison.Ordinal))
                    return;

                _auditShareLocation = value;
                RaisePropertyChanged(nameof(AuditShareLocation));
            }
        }

        private bool _anonymousLogin = true;

        public bool AnonymousLogin
        {
            get { return _anonymousLogin; }
            set
            {
                if (_anonymousLogin == value)
                    return;

                _anonymousLogin = value;
                RaisePropertyChanged(nameof(AnonymousLogin));
            }
        }

        private bool _clearfileDaily = true;

        public bool ClearfileDaily
        {
            get { return _clearfileDaily; }
            set
            {
                if (_clearfileDaily == value)
                    return;

                _clearfileDaily = value;
                RaisePropertyChanged(nameof(ClearfileDaily));
            }
        }

        private string _domainName = string.Empty;

        public string DomainName
        {
            get { return _domainName; }
            set
            {
                if (string.Equals(_domainName, value, StringComparison.Ordinal))
                    return;

                _domainName = value;
                RaisePropertyChanged(nameof(DomainName));
            }
        }

        private string _username = string.Empty;

        public string Username
        {
            get { return _username; }
            set
            {
                if (string.Equals(_username, value, StringComparison.Ordinal))
                    return;

                _username = value;
                RaisePropertyChanged(nameof(Username));
            }
        }

        private string _password = string.Empty;
        public string Password
        {
            get { return _password; }
            set
            {
                if (string.Equals(_password, value, StringComparison.Ordinal))
                    return;

                _password = value;
                RaisePropertyChanged(nameof(Password));
            }
        }

        /// <summary>
        /// Saved and restored as Samba_TimeOutSeconds, but none of the commands here pass it to
        /// TBExcelModality or to an HttpClient.
        /// </summary>
        private int _timeOut = 10;

        public int TimeOutSeconds
        {
            get { return _timeOut; }
            set
            {
                if (_timeOut == value)
                    return;

                _timeOut = value;
                RaisePropertyChanged(nameof(TimeOutSeconds));
            }
        }

        private bool _loading;
        /// <summary>
        /// Set true at the start of each network command and set false again on success, on a
        /// non-success HTTP status and in every catch block.
        /// </summary>
        public bool Loading
        {
            get
            {
                return _loading;
            }
            set
            {
                if (_loading == value)
                    return;
                _loading = value;
                RaisePropertyChanged(nameof(Loading));
            }
        }

        /// <summary>
        /// Chooses the path used by TestCommand and FileCountCommand: true sends requests to the
        /// HTTP service on port 43561, false works on the share file through TBExcelModality.
        /// </summary>
        private bool _enableLocalApi;

        public bool EnableLocalApi
        {
            get
            {
                return _enableLocalApi;
            }
            set
            {
                if (_enableLocalApi == value)
                    return;
                _enableLocalApi = value;
                RaisePropertyChanged(nameof(EnableLocalApi));
            }
        }
        #endregion Properties

        /// <summary>
        /// Each access to this getter builds a new Command instance.
        /// </summary>
        public Command SaveCommand
        {
            get
            {
                return new Command(async () =>
                {
                    Preferences.Set("Samba_IPAddress", IPAddress);
                    Preferences.Set("Samba_AuditShareName", AuditShareLocation);
                    Preferences.Set("Samba_ShareName", ShareLocation);
                    Preferences.Set("Samba_AnonymousLogin", AnonymousLogin);
                    Preferences.Set("Samba_DomainName", DomainName);
                    Preferences.Set("Samba_Username", Username);
                    // The password goes to SecureStorage before the plain preference is removed,
                    // so if SetAsync throws, the older plain value remains and the later Set calls
                    // do not run.
                    await SecureStorage.SetAsync("Samba_Password", Password ?? string.Empty);
                    Preferences.Remove("Samba_Password");
                    Preferences.Set("Samba_ClearfileDaily", ClearfileDaily);
                    Preferences.Set("Samba_TimeOutSeconds", TimeOutSeconds);
                    Preferences.Set("EnableLocalApi", EnableLocalApi);

                    UserDialogs.Instance.Toast("Settings saved");
                    // After saving, a connection test runs on a new TBExcelModality(false) that
                    // gets no settings from this page model; this command has no try/catch around
                    // it.
                    TBExcelModality excel = new TBExcelModality(false);
                    await excel.TestConnection();

                });
            }
        }

        public Command TestCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // Built from the unsaved on-screen values. In the local API branch only its
                    // IPAddress is read, but it is still closed in the finally block.
                    TBExcelModality excel = new TBExcelModality(true)
                    {
                        IPAddress = IPAddress,
                        AnonymousLogin = AnonymousLogin,
                        DomainName = DomainName,
                        Password = Password,
                        ShareName = ShareLocation,
                        Username = Username,
                        ClearfileDaily = ClearfileDaily,
                    };
                    try
                    {
                        Loading = true;
                        if (EnableLocalApi)
                        {
                            // The payload describes one worksheet of ten column names. Each
                            // JsonWorksheetData entry's ColNumber is a zero-based index into
                            // Columns, so 0 is "Patient ID" and 9 is "RIS Code ID". Columns 1
                            // ("Accession Number") and 5 ("Modality") get no value.
                            var jsonData = new JsonModality()
                            {
                                DeviceId = _cred.DeviceId,
                                UserId = _cred.UserId,
                                Type = "Worklist",
                                Worksheets = new List<JsonWorksheet>()
                                 {
                                       new JsonWorksheet()
                                       {
                                           Name = "Sheet1",
                                           Columns = new string[]{
                                            "Patient ID",
                                            "Accession Number",
                                            "Patient Name",
                                            "Patient Sex",
                                            "Birth Date",
                                            "Modality",
                                            "Study Date",
                                            "Study Description",
                                            "Physician name",
                                           "RIS Code ID"
                                        }.ToList(),
                                        Data = new List<JsonWorksheetData>()
                                           {
                                               new JsonWorksheetData()
                                               {
                                                   ColNumber  = 0,
                                                   Value = "8806025011089"
                                               },
                                                new JsonWorksheetData()
                                               {
                                                   ColNumber  = 2,
                                                   Value = "Patient^Test"
                                               },
                                                new JsonWorksheetData()
                                               {
                                                   ColNumber  = 3,
                                                   Value = "M"
                                               },
                                                  new JsonWorksheetData()
                                               {
                                                   ColNumber  = 4,
                                                    Value = DateTime.Now.AddYears(-20).ToString("MM/dd/yyyy")
                                               },
                                                  new JsonWorksheetData()
                                               {
                                                   ColNumber  = 6,
                                                    Value = DateTime.Now.ToString("MM/dd/yyyy")
                                               },
                                                   new JsonWorksheetData()
                                               {
                                                   ColNumber  = 7,
                                                    Value = "Chest"
                                               },
                                                    new JsonWorksheetData()
                                               {
                                                   ColNumber  = 8,
                                                    Value = "123456789"
                                               },
                                                     new JsonWorksheetData()
                                               {
                                                   ColNumber  = 9,
                                                    Value = "SPOrder"
                                               },

                                           }
                                       }
                                   }
                            };
                            // No Timeout is set on this client, so HttpClient's default timeout
                            // applies, unlike the 3-second limit in the count and local API tests.
                            var httpClient = new System.Net.Http.HttpClient();
                            // NullValueHandling.Ignore leaves properties that are null out of the
                            // JSON instead of sending them as null.
                            var serObject = JsonConvert.SerializeObject(jsonData, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
                            var content = new System.Net.Http.StringContent(serObject);
                            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                            var response = await httpClient.PostAsync($"http://{excel.IPAddress}:43561/Modality", content);
                            // A non-success status clears Loading and raises no alert.
                            if (response.IsSuccessStatusCode)
                            {
                                Loading = false;
                                UserDialogs.Instance.Alert("Test patient was populated successfully with provided settings", "Test populated");


                            }
                            else
                                Loading = false;

                        }
                        else
                        {
                            // The handler receives the row to write and fills the same column
                            // indexes as the JSON payload. It is attached before
                            // LoadOrCreateFileOnShare runs, so any OnPopulate raised during that
                            // call is handled.
                            excel.OnPopulate += (sender, startRow) =>
                            {
                                excel.Worksheet.Cells[startRow, 0].SetValueAsText("8806025011089");
                                excel.Worksheet.Cells[startRow, 2].SetValueAsText("Patient^Test");
                                excel.Worksheet.Cells[startRow, 3].SetValueAsText("M");
                                excel.Worksheet.Cells[startRow, 4].SetValueAsText(DateTime.Now.AddYears(-20).ToString("MM/dd/yyyy"));
                                excel.Worksheet.Cells[startRow, 6].SetValueAsText(DateTime.Now.ToString("MM/dd/yyyy"));
                                excel.Worksheet.Cells[startRow, 7].SetValueAsText("Chest");
                                excel.Worksheet.Cells[startRow, 8].SetValueAsText("123456789");
                                excel.Worksheet.Cells[startRow, 9].SetValueAsText("SPOrder");
                            };
                            // The share work runs on a thread-pool thread. An exception thrown
                            // there is rethrown at the await and reaches the catch below.
                            await Task.Run(() =>
                            {
                                excel.LoadOrCreateFileOnShare();
                                Loading = false;

                                UserDialogs.Instance.Alert("Test patient was populated successfully with provided settings", "Test populated");
                            });
                        }

                    }
                    catch (Exception e)
                    {
                        Loading = false;
                        // The inner exception's message becomes the alert body, which is null when
                        // there is no inner exception, and the outer message becomes the title.
                        UserDialogs.Instance.Alert(e.InnerException?.Message, e.Message);
                    }
                    finally
                    {
                        // Runs after success, after a handled failure and in the local API branch
                        // alike.
                        excel.Close();
                    }
                });
            }
        }

        public Command ClearFileCommand
        {
            get
            {
                return new Command(async () =>
                {
                    TBExcelModality excel = new TBExcelModality(true)
                    {
                        IPAddress = IPAddress,
                        AnonymousLogin = AnonymousLogin,
                        DomainName = DomainName,
                        Password = Password,
                        ShareName = ShareLocation,
                        Username = Username,
                        ClearfileDaily = ClearfileDaily,
                    };
                    try
                    {
                        Loading = true;

                        await Task.Run(() =>
                        {
                            // Clearing comes before LoadOrCreateFileOnShare, so the file is
                            // cleared first and then loaded or created again on the share.
                            excel.ClearExcelFile();
                            excel.LoadOrCreateFileOnShare();
                            Loading = false;
                            UserDialogs.Instance.Alert("File was cleared successfully with provided settings", "Test completed");
                        });
                    }
                    catch (Exception e)
                    {
                        Loading = false;
                        UserDialogs.Instance.Alert(e.InnerException?.Message, e.Message);
                    }
                    finally
                    {
                        excel.Close();
                    }
                });
            }
        }

        public Command FileCountCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // The constructor flag is the inverse of EnableLocalApi, whereas TestCommand
                    // always passes true.
                    TBExcelModality excel = new TBExcelModality(!EnableLocalApi)
                    {
                        IPAddress = IPAddress,
                        AnonymousLogin = AnonymousLogin,
                        DomainName = DomainName,
                        Password = Password,
                        ShareName = ShareLocation,
                        Username = Username,
                        ClearfileDaily = ClearfileDaily,
                    };
                    try
                    {
                        Loading = true;
                        if (EnableLocalApi)
                        {
                            var httpClient = new System.Net.Http.HttpClient();
                            // The timeout is set before the first request, since HttpClient does
                            // not allow Timeout to change once a request has been sent. A request
                            // taking over 3 seconds ends in the catch block.
                            httpClient.Timeout =  TimeSpan.FromSeconds(3);
                            var response = await httpClient.GetAsync($"http://{excel.IPAddress}:43561/Modality/WorklistCount");
                            this.Loading = false;
                            if (response.IsSuccessStatusCode)
                            {
                                var raw = await response.Content.ReadAsStringAsync();
                                // The response body must be a plain integer; any other text makes
                                // int.Parse throw, and the catch shows the error. A non-success
                                // status shows no alert at all.
                                var worklistCount = int.Parse(raw);
                                UserDialogs.Instance.Alert($"Found {worklistCount} patient(s) in file", "File patient count");

                            }
                        }
                        else
                        {
                            excel.OnPopulate += (sender, startRow) =>
                            {
                                // The count is derived from the row index passed to the handler.
                                // For example, startRow 6 is reported as 5 patients. If FileCount
                                // never raises OnPopulate, no alert is shown.
                                UserDialogs.Instance.Alert($"Found {startRow - 1} patient(s) in file", "File patient count");
                            };
                            await Task.Run(() =>
                            {
                                excel.FileCount();
                                Loading = false;
                            });
                        }
                    }
                    catch (Exception e)
                    {
                        Loading = false;
                        UserDialogs.Instance.Alert(e.InnerException?.Message, e.Message);
                    }
                    finally
                    {
                        excel.Close();
                    }
                });
            }
        }

        public Command TestBacgroundCommand
        {
            get
            {
                return new Command(async () =>
                {

                    // Queues a sync record instead of contacting the share directly.
                    // CustomSyncType is the name "TBExcelModality", AffectedId is a new random
                    // Guid, and Priority is 2.
                    var syncAction = new Torretec.Common.Sync.SyncAction()
                    {
                        CustomSyncType = nameof(TBExcelModality),
                        AffectedId = Guid.NewGuid(),
                        FromBroker = false,
                        Priority = 2
                    };
                    // Inserting with autoBackgroundSync false and then calling
                    // TriggerBackgroundSync starts the sync only once the insert has completed.
                    await _repo.Insert(syncAction, autoBackgroundSync: false);
                    _repo.TriggerBackgroundSync();
                    UserDialogs.Instance.Toast("Added to queue");
                });
            }
        }
        public Command TestLocalAPICommand
        {
            get
            {
                return new Command(async () =>
                {
                    Loading = true;
                    var httpClient = new System.Net.Http.HttpClient();
                    try
                    {
                        var excel = new TBExcelModality(false)
                        {
                            IPAddress = IPAddress,
                            AnonymousLogin = AnonymousLogin,
                            DomainName = DomainName,
                            Password = Password,
                            ShareName = ShareLocation,
                            Username = Username,
                            ClearfileDaily = ClearfileDaily,
                        };
                        httpClient.Timeout = TimeSpan.FromSeconds(3);
                        // The connection test runs before the HTTP call. If it throws, the GET is
                        // skipped and its exception is shown by the catch block.
                        await excel.TestConnection();
                        var response = await httpClient.GetAsync($"http://{excel.IPAddress}:43561/Modality/Test");
                        Loading = false;
                        if (response.IsSuccessStatusCode)
                        {
                            UserDialogs.Instance.Alert("Local Api could be accessed", "Test Successful");
                        }
                        else
                        {
                            // Sends a non-success status into the catch block, which shows
                            // "Failed" as the alert title and a null body, since this exception
                            // has no inner exception.
                            throw new Exception("Failed");
                        }
                    }
                    catch (Exception ex)
                    {
                        Loading = false;
                        UserDialogs.Instance.Alert(ex.InnerException?.Message, ex.Message);
                    }
                });
            }
        }
    }
}
