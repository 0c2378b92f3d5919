using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Essentials;

using FreshMvvm;
using DorveLor.Core.Pages;
using Acr.UserDialogs;
using SQLite;
using CYVOVAN.Core.Models.Mobile;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;
using Torretec.Common;
using Torretec.Common.Models;
using Torretec.Interfaces;
using DorveLor.Core.Navigation.Containers;
using Xamarin.Forms.PlatformConfiguration.TizenSpecific;
using ZXing.Net.Mobile.Forms;
using Acr.UserDialogs.Forms;
using DLToolkit.Forms.Controls;
using Telerik.Windows.Documents.Spreadsheet.Expressions.Functions;
using Torretec.Common.Sync;
using Newtonsoft.Json;
using PropertyChanged;
using Exception = System.Exception;
using System.Collections.ObjectModel;
using Torretec.Common.FormBuilder;
using Torretec.Common.FormBuilder.Interfaces;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Torretec.Common.FormBuilder.Models;
using CYVOVAN.Core.Models.Mobile;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PlatformConfiguration;

using System.Threading.Tasks;
using System.Runtime.InteropServices;
using ButtonCircle.FormsPlugin.Abstractions;
using Newtonsoft.Json;
using FFImageLoading;
using System.Collections.ObjectModel;
using Torretec.Common;
using SkiaSharp;
using CYVOVAN.Core.Models;
using System.Threading.Tasks;

using Repository;
using Torretec.Common.Sync;
using Repository.Interfaces;
using Repository.Models;
using DorveLor.Providers.Interfaces;


namespace DorveLor.Core.PageModels
{
    public partial class ProfileBuilderPageModel : FreshBasePageModel, ITorretecFormBuilderContext, IBuilderPageModel
    {
        ISyncDataProvider<SyncAction> _sync;
        IShellMasterDetailContainer _shell;
        IRepoService<SQLiteAsyncConnection> _repo;
        IWebApiComms _webApi;
        ICredentialService _cred;

        public event EventHandler<ControlsLoadedArgs> ControlsLoaded;
        public event EventHandler<ReverseInitArgs> OnReverseInit;
        public event EventHandler RefreshPage;

        public Guid? CurrentItemId { get; set; }
        public bool StackSet { get; set; } = false;
        public bool        AllowSavingWithoutCompulsory { get; set; } = false;
        public List<TorretecControl> MissingCompulsoryFields { get; set; }
        public Dictionary<string, Func<object, Task<bool>>> CustomValidations { get; set; } = new Dictionary<string, Func<object, Task<bool>>>();
        public Tuple<ProfileBuilderSetup, Guid?> PageSetup { get; set; }
        public List<TorretecControl> TorretecControls;
        public bool IsControlsLoaded { get; set; } = false;
        public Guid? CurrentModalControlId { get; set; }

        public ObservableDictionary<string, object>                     ControlValues                  { get; set; } = new ObservableDictionary<string, object>();
        public Guid                                                     MedicalHistoryGroupId;
        public Dictionary<string, object>                               InitialControlValues { get; set; }
        public ObservableDictionary<string, bool> ControlVisibility { get; set; }
        public ObservableDictionary<string, string> ControlValidationMessages { get; set; }
        public bool             UseMainThreadToBuildForm { get; set; } = false;
        public FormBuilder FormBuilder { get; set; }
        public bool             ReloadPending { get; set; } = true;
        public bool ReverseInitFired { get; set; } = false;


        bool IsNewItem = false;
        public bool UploadDelayComplete { get; set; } = false;


        TorretecControl contactDetails = null;
        TorretecControl emailField = null;

        ISelectedUser _selectedUser;

        public ProfileBuilderPageModel(IShellMasterDetailContainer shell
                                       ,IRepoService<SQLiteAsyncConnection> repo
                                       ,IWebApiComms                        webApi
                                       ,ICredentialService                  cred
                                       ,ISelectedUser                       selectedUser
                                       ,ISyncDataProvider<SyncAction>       sync)
        {
            _shell                     = shell;
            _repo                      = repo;
            _webApi                    = webApi;
            _cred                      = cred;
            _selectedUser              = selectedUser;
            _sync                      = sync;
            ControlValues              = new ObservableDictionary<string, object>();
        }

        public override async void ReverseInit(object returnedData)
        {
            ReverseInitFired = true;
            MasterLoading = false;

            base.ReverseInit(returnedData);
            
            // Only a ControlLookup result sets the wound location. Its string Id must parse as a
            // Guid; other returned data is just forwarded to OnReverseInit.
            var address = returnedData as ControlLookup;
            if (address != null)
            {
                ControlValues[WoundcareWound.locationControlId.ToString()] = Guid.Parse(address.Id);
            }

            // The event is raised after the lookup is applied, so handlers see the updated
            // location value.
            OnReverseInit?.Invoke(null, new ReverseInitArgs() { ReturnedData = returnedData } );
        }

        /// <summary>
        /// Close every popup-type control by hiding it and clearing its bound value. Only keys
        /// already in the dictionaries are touched. If FormBuilder is null, nothing happens.
        /// </summary>
        private void HidePopups()
        {
            var componentPopupControls = FormBuilder?.Controls.Where(o => o.ControlType == TorretecControlType.Popup)?.ToList();

            foreach (var popupControl in componentPopupControls ?? new List<TorretecControl>())
            {
                if (ControlVisibility.ContainsKey(popupControl.BindingControlId))
                    ControlVisibility[popupControl.BindingControlId] = false;

                if (ControlValues.ContainsKey(popupControl.BindingControlId))
                    ControlValues[popupControl.BindingControlId] = null;

            }

        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            // Coming back from a child page via ReverseInit skips the full reload. The flag is
            // cleared so the next real appearance loads again.
            if (ReverseInitFired)
            {
                ReverseInitFired = false;
                MasterLoading = false;
            }
            else
            {
                MasterLoading = true;

                base.ViewIsAppearing(sender, e);

                // Start from the menu page's current loading state, then follow later
                // "MasterLoading" messages.
                MasterLoading = ((MainMasterPageModel)((ShellMasterDetailContainer)_shell)._menuPage.BindingContext).Loading;

                // This subscription is removed in ViewIsDisappearing. Both use the same sender
                // type and message name so they stay paired.
                MessagingCenter.Instance.Subscribe<string, bool>("MasterLoading", "Loading", (o, i) =>
                {
                    Device.BeginInvokeOnMainThread(delegate
                    {
                        MasterLoading = i;
                    });
                });


                // Details load off the UI thread so the page can appear first.
                Task.Factory.StartNew(async () =>
                {
                    Debug.WriteLine($"[{DateTime.Now.ToString()}] ProfileBuilderPageModel.LoadDetails - >");
                    await LoadDetails();
                    Debug.WriteLine($"[{DateTime.Now.ToString()}] ProfileBuilderPageModel.LoadDetails <-");

                    // StackSet makes sure ControlsLoaded asks for the stack to be added only once
                    // per page model, however often the page reappears.
                    if(!StackSet)
                    {
                        StackSet = true;
                        Debug.WriteLine($"[{DateTime.Now.ToString()}] ProfileBuilderPageModel.ControlsLoaded - >");
                        ControlsLoaded.Invoke(null, new ControlsLoadedArgs() { AddStack=true });
                        Debug.WriteLine($"[{DateTime.Now.ToString()}] ProfileBuilderPageModel.ControlsLoaded <-");
                    }
                });
            }
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            
            MessagingCenter.Instance.Unsubscribe<string, bool>("MasterLoading", "Loading");
            // Start the next appearance in the loading state until the menu reports otherwise.
            MasterLoading = true;
        }

        private bool _isButtonsEnabled = false;
        public bool IsButtonsEnabled
        {
            get
            {
                return _isButtonsEnabled;
            }
            set
            {
                // All setters here return early on an equal value, so bindings are not notified
                // when nothing changed.
                if (_isButtonsEnabled == value)
                    return;

                _isButtonsEnabled = value;
                // Command-bound buttons re-evaluate when this changes, so the add command is
                // re-raised along with the button state.
                RaisePropertyChanged(nameof(AddNewItemCommand));
                RaiseButtonStateChanged();

                RaisePropertyChanged(nameof(IsButtonsEnabled));
            }
        }


        public async Task LoadDetails()
        {
        }

        void TriggerFormbuilderChanges(object sender, PropertyChangedEventArgs e)
        {
            // Dictionary change notifications arrive as "Item[key]". Dropping the last character
            // and the "Item[" prefix leaves the control key, e.g. "Item[abc]" becomes "Item[abc"
            // and then "abc".
            var propertyName = e.PropertyName.Substring(0, e.PropertyName.Length - 1).Replace("Item[",  "");
            if(CurrentItem is WoundcareWound w)
            {
                // Wound and wound-progress handlers get the sender and run on the main thread. The
                // patient handler gets no sender and runs on a background task.
                Device.BeginInvokeOnMainThread(async delegate
                {
                    await w.PropertyChanged(propertyName, FormBuilder, _repo, sender);
                });
            }
            else if (CurrentItem is WoundcareWoundProgres w2)
            {
                Device.BeginInvokeOnMainThread(async delegate
                {
                    await w2.PropertyChanged(propertyName, FormBuilder, _repo, sender);
                });
            }
            else if (CurrentItem is Patient p)
            {
                Task.Factory.StartNew(async () =>
                {
                    await p.PropertyChanged(propertyName, FormBuilder, _repo);
                });
            }
        }

        public override void Init(object initData)
        {
            base.Init(initData);
            // Form actions can call these by name. Each pushes its popup on the main thread and
            // reports success at once, without waiting for the push.
            ContextFunctions.Add("NavPatientHome", async (o) =>
            {
                Device.BeginInvokeOnMainThread(async delegate
                {
                    var popup = new PatientPopup("Details");
                    await PopupNavigation.Instance.PushAsync(popup, false);
                });

                return true;
            });

            ContextFunctions.Add("OpenDigitalCabinet", async (o) =>
            {
                Device.BeginInvokeOnMainThread(async delegate
                {
                    var popup = new PatientPopup("DigitalCabinet");
                    await PopupNavigation.Instance.PushAsync(popup, false);
                });

                return true;
            });

            TorretecControls = new List<TorretecControl>();

            MessagingCenter.Instance.Subscribe<string, Guid>("PatientSelectedMessage", "RefreshPatient", (o, i) =>
            {
                Device.BeginInvokeOnMainThread(async delegate
                {
                    // An empty id means no patient was chosen. The context property is set to true
                    // only when the host context is the patient's IsAtRisk flag, and to false for
                    // any other non-blank context.
                    if (i == Guid.Empty)
                    {
                        if (!string.IsNullOrWhiteSpace(FormBuilder.Context.Host.ContextBy))
                        {
                            if (FormBuilder.Context.Host.ContextBy == $"{nameof(Patient)}{nameof(Patient.IsAtRisk)}")
                                ControlValues[FormBuilder.Context.Host.ContextPropertyId.ToString()] = true;
                            else
                                ControlValues[FormBuilder.Context.Host.ContextPropertyId.ToString()] = false;
                        }
                            
                    }
                    else
                    {
                        PageTitle = $"Profile Builder";

                        CurrentItem = await _repo.Master.GetAsync<WoundcareWound>(o => o.Id == i);
                        
                        CurrentItemId = ((Patient)CurrentItem).Id;
                        // Clear every control value so nothing from the previous record carries
                        // over to the newly loaded item.
                        ControlValues.ForEach((k, v) => ControlValues[k] = null);
                    }
                });
            });

            MessagingCenter.Instance.Subscribe<string, Guid>("PatientSelectedMessage", "RefreshPatientViews", (o, i) =>
            {
                Device.BeginInvokeOnMainThread(async delegate
                {
                    CurrentItem = await _repo.Master.GetAsync<WoundcareWound>(o => o.Id == i);
                    CurrentItemId = ((Patient)CurrentItem).Id;
                });
            });

            Task.Factory.StartNew(async () =>
            {
                
			});

        }
        public async Task<bool> ValidatePatientNotExists(Guid? identificationTypeId, string identificationNo)
        {
            // Without both an identification type and a number there is nothing to match, so no
            // request is made.
            if (!identificationTypeId.HasValue || string.IsNullOrEmpty(identificationNo))
                return false;

            // Check the server for patients with the same identification. Every path returns
            // false, so callers never read a match from the result; a match is offered through a
            // popup instead.
            var dups = await _webApi.PostAsync<List<Patient>>("api/patient/mobileDuplicates", new { identificationTypeId, identificationNo });

            if (dups.Success)
            {
                if (dups.Data.Count > 0)
                {
                    var identificationTypeIdControl = TorretecControls.FirstOrDefault(o => o.PropertyName == $"CurrentItem.{nameof(Patient.IdentificationTypeId)}");
                    var identificationNoControl = TorretecControls.FirstOrDefault(o => o.PropertyName == $"CurrentItem.{nameof(Patient.IdentificationNo)}");

                    // The request is awaited, so the user may have edited the fields meanwhile.
                    // The popup is shown only if both fields still hold the values that were sent,
                    // so a stale reply can't offer patients for old input.
                    var currentIdentificationTypeId = (Guid?)ControlValues[identificationTypeIdControl.BindingControlId];

                    if (currentIdentificationTypeId != identificationTypeId
                        || ControlValues[identificationNoControl.BindingControlId]?.ToString() != identificationNo)
                        return false;

                    var popup = new DuplicatePatientPopup();
                    popup.PatientDisplay = App.PatientDisplayName;
                    popup.PatientDisplayMultiple = App.PatientDisplayNameMultiple;
                    popup.Patients = new System.Collections.ObjectModel.ObservableCollection<Patient>(dups.Data);
                    // Choosing a patient does not change this page directly. It broadcasts the
                    // patient id on "PatientSelectedMessage" / "Selected", and subscribers load
                    // that patient.
                    popup.OnPatientSelected += async (s, e) =>
                    {
                        GettingThingsReady = true;

                        // Add minor delay for animation
                        if (Device.Idiom == TargetIdiom.Tablet)
                            await Task.Delay(300);


                        MessagingCenter.Instance.Send("PatientSelectedMessage", "Selected", popup.SelectedPatient.Id);
                    };

                    // The reply can arrive off the UI thread, and popups must be pushed on the
                    // main thread.
                    Device.BeginInvokeOnMainThread(async delegate
                    {
                        await PopupNavigation.Instance.PushAsync(popup, false);
                    });
                }

            }

            return false;
        }

        public int UploadPerc
        {
            get => _UploadPerc;
            set
            {
                if (_UploadPerc == value)
                    return;

                _UploadPerc = value;
                RaisePropertyChanged();
            }
        }

        public string UploadProgress
        {
            get => _UploadProgress;
            set
            {
                if (string.Equals(_UploadProgress, value, StringComparison.Ordinal))
                    return;

                _UploadProgress = value;
                RaisePropertyChanged();
            }
        }

        public bool GettingThingsReady
        {
            get => _GettingThingsReady;
            set
            {
                if (_GettingThingsReady == value)
                    return;

                _GettingThingsReady = value;
                RaisePropertyChanged();
            }
        }


        public bool MasterLoading
        {
            get => _MasterLoading;
            set
            {
                if (_MasterLoading == value)
                    return;

                _MasterLoading = value;
                RaisePropertyChanged();
            }
        }

       

        public string ProgressText
        {
            get => _ProgressText;
            set
            {
                if (string.Equals(_ProgressText, value, StringComparison.Ordinal))
                    return;

                _ProgressText = value;
                RaisePropertyChanged();
            }
        }

        object _currentItem;
        public object CurrentItem
        {
            get
            {
                return _currentItem;;
            }
            set
            {
                // Equals compares by reference unless the item type overrides it, so assigning the
                // same record again raises no change.
                if (Equals(_currentItem, value)) return;
                _currentItem = value;
                RaisePropertyChanged(nameof(CurrentItem));
            }
        }
        string _PageTitle;

        public string PageTitle
        {
            get
            {
                return _PageTitle;
            }
            set
            {
                if (string.Equals(_PageTitle, value, StringComparison.Ordinal))
                    return;

                _PageTitle = value;
                RaisePropertyChanged(nameof(PageTitle));
            }
        }


        ICommand _newItem;
        ICommand _cancelItem;


        string _ProgressText;
        bool _MasterLoading = false;
        bool _GettingThingsReady = false;

        string _UploadProgress;
        int _UploadPerc = 0;
    }
}
