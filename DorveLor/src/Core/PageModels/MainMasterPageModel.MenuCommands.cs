/*
 * Menu behaviour for the master page model. Navigation commands first ask HasUnsavedChanges
 * whether to stop. If not, they reset the patient and consultation selection on _selectedUser,
 * update the selection flags and Loading, and rebuild the shell menu through SetListSource.
 * LoadUser refreshes PatientName, UserName and CurrentUser from the local SQLite repository.
 * RefreshQuestionnaireVisibility hides or shows questionnaire menu entries using the two dependant
 * maps. The file also handles sign-out, a heartbeat counter for practitioner connectivity, a
 * sync-driven app reinitialisation guarded by ReloadRequested, and a workflow status update that
 * falls back to a sync call when the server rejects it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using FreshMvvm;
using DorveLor.Bootstrap.Constants;
using DorveLor.Core.Navigation.Containers;
using DorveLor.Providers.Interfaces;
using Torretec.Common;
using Torretec.Common.PushNotifications;
using Torretec.Common.Sync;
using Torretec.Interfaces;
using Plugin.Connectivity;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Permission = Plugin.Permissions.Abstractions.Permission;
using Repository.Interfaces;
using CYVOVAN.Core.Models.Mobile;
using Repository.Models;
using Repository.Models.BackendModels;
using Repository.Models.ViewModels;
using SQLite;
using Xamarin.Forms;
using static DorveLor.Core.Navigation.Containers.ShellMasterDetailContainer;

namespace DorveLor.Core.PageModels
{
    public partial class MainMasterPageModel : FreshBasePageModel
    {
        #region Questionnaire visibility
        /// <summary>
        /// Dependant lists keyed by Guid for questionnaire categories.
        /// RefreshQuestionnaireVisibility passes this map to GetExcludedBasedOnDependants.
        /// </summary>
        public Dictionary<Guid, List<QuestionnaireDependant>> SeperateQuestionnaireCategoriesDependants
        {
            get => _seperateQuestionnaireCategoriesDependants;
            set
            {
                // Dictionary does not override Equals, so this is a reference check. Assigning the
                // same instance after changing its contents raises no change notification.
                if (Equals(SeperateQuestionnaireCategoriesDependants, value)) return;
                _seperateQuestionnaireCategoriesDependants = value;
                RaisePropertyChanged(nameof(SeperateQuestionnaireCategoriesDependants));
            }
        }

        /// <summary>
        /// Group-level counterpart of the category map above, with the same reference-based change
        /// check.
        /// </summary>
        public Dictionary<Guid, List<QuestionnaireDependant>> SeperateQuestionnaireGroupDependants
        {
            get => _seperateQuestionnaireGroupDependants;
            set
            {
                if (Equals(SeperateQuestionnaireGroupDependants, value)) return;
                _seperateQuestionnaireGroupDependants = value;
                RaisePropertyChanged(nameof(SeperateQuestionnaireGroupDependants));
            }
        }

        /// <summary>
        /// Asks QuestionnaireGroup for the category and group ids excluded for the current patient,
        /// consultation, user and app mode. It then sets IsHidden on the matching shell page
        /// metadata and rebuilds the menu list, passing the menu page's current SelectedItem so the
        /// selection is kept. The method always returns true.
        /// </summary>
        public async Task<bool> RefreshQuestionnaireVisibility()
        {
            var excludedByDependants = await QuestionnaireGroup.GetExcludedBasedOnDependants(_repo,
                null,
                SeperateQuestionnaireCategoriesDependants,
                SeperateQuestionnaireGroupDependants,
                _selectedUser.SelectedPatientId,
                _selectedUser.ConsultationId,
                _cred.UserId,
                _selectedUser.IsPatientApp);

            // Only entries that have a category id listed in loadedQuestionnaireDependants are
            // touched; all other entries keep their current IsHidden value. ToList takes a
            // snapshot of PageMetaData before filtering.
            var toShow = ((ShellMasterDetailContainer)_shell).PageMetaData.ToList().Where(o => o.QuestionnaireCategoryId.HasValue && loadedQuestionnaireDependants.Contains(o.QuestionnaireCategoryId.Value));

            foreach (var toSho in toShow.ToList())
            {
                // Casting to Guid? lets the nullable ids on the metadata be compared directly, so
                // a null group id never matches. Example: with excluded categories {A} and no
                // excluded groups, an entry with category A is hidden, and an entry with category
                // B is shown again even if it was hidden before.
                if (excludedByDependants.CategoryIds.Select(o => (Guid?)o).ToList().Contains(toSho.QuestionnaireCategoryId) ||
                    excludedByDependants.GroupIds.Select(o => (Guid?)o).ToList().Contains(toSho.QuestionnaireGroupId))
                    toSho.IsHidden = true;
                else
                    toSho.IsHidden = false;
            }

            ((ShellMasterDetailContainer)_shell).SetListSource(null, true, (CustomNavigationItemModel)((MainMasterPageModel)((ShellMasterDetailContainer)_shell)._menuPage.BindingContext).SelectedItem, true, true);

            return true;
        }
        #endregion

        /// <summary>
        /// Collects camera and microphone into one request when either is not granted. If both are
        /// already granted, no prompt appears. The statuses returned by the request are not
        /// inspected.
        /// </summary>
        public async Task CheckPermissions()
        {
            var permissionsToRequest = new List<Permission>();
            var cameraPermissionState = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
            if (cameraPermissionState != PermissionStatus.Granted)
                permissionsToRequest.Add(Permission.Camera);
            var microphonePermissionState = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Microphone);
            if (microphonePermissionState != PermissionStatus.Granted) permissionsToRequest.Add(Permission.Microphone);

            if (permissionsToRequest.Count > 0)
                await CrossPermissions.Current.RequestPermissionsAsync(permissionsToRequest.ToArray());
        }

        /// <summary>
        /// Returns true when the caller should stop navigating. It gathers every builder page model
        /// that reports changes. If there are none, it returns false. If there are some, the user
        /// chooses Save, Ignore or Cancel, and the return value follows from that choice.
        /// </summary>
        public async Task<bool> HasUnsavedChanges(bool displayDialog, bool canSkip = false)
        {
            IBuilderPageModel cont = null;

            var unsavedChanges = new List<Tuple<IBuilderPageModel, CustomNavigationItemModel>>();
            var errors = new List<Tuple<IBuilderPageModel, string>>();

            // Only menu items whose identifier already has a page in the shell are examined, so
            // pages that were never opened are not checked.
            foreach (var item in Items)
            {
                if (((ShellMasterDetailContainer)_shell).Pages.ContainsKey(item.Identifier))
                {
                    var d = ((ShellMasterDetailContainer)_shell).Pages[item.Identifier];
                    // Only a NavigationPage whose current page is bound to an IBuilderPageModel
                    // counts as a form. Any other page type is ignored.
                    if (d is NavigationPage np && np.CurrentPage != null && np.CurrentPage.BindingContext is IBuilderPageModel)
                    {
                        cont = np.CurrentPage.BindingContext as IBuilderPageModel;
                        if (cont.DidDataChange())
                            unsavedChanges.Add(new Tuple<IBuilderPageModel, CustomNavigationItemModel>(cont, item));
                    }
                }
            }

            if (unsavedChanges.Count > 0)
            {
                // Cancel returns true. Ignore Changes without canSkip also returns true, and so
                // does any other result. Navigation continues only through a successful save or an
                // allowed ignore.
                var res = await UserDialogs.Instance.ActionSheetAsync("Unsaved changes", "Cancel", null, null, new[] { "Save Changes", "Ignore Changes" });
                // Each form with missing required fields adds an error. Every valid form is saved
                // through AddNewItemCommand.Execute(true). Example: with two dirty forms, one
                // missing 3 fields, the other form is saved, one error is recorded, and the method
                // returns true.
                if (res == "Save Changes")
                {
                    foreach (var form in unsavedChanges)
                    {
                        var controlsInvalid = await form.Item1.GetMissingRequiredFields();
                        if (controlsInvalid.Count > 0)
                        {
                            errors.Add(new Tuple<IBuilderPageModel, string>(form.Item1,
                                $"{form.Item2.PageHeader} has {controlsInvalid.Count} field(s) that have validation errors. Please open the form and review the fields"
                                ));
                        }
                        else
                            form.Item1.AddNewItemCommand.Execute(true);
                    }
                }
                else if (res == "Cancel")
                    return true;
                else if (res == "Ignore Changes" && canSkip)
                {
                    // Clearing DirtyControls makes DidDataChange stop flagging the form.
                    // ReloadPending makes AllValidationsPassed call LoadDetails before it
                    // validates, so the discarded edits are not checked.
                    foreach (var form in unsavedChanges)
                    {
                        form.Item1.DirtyControls.Clear();
                        form.Item1.ReloadPending = true;
                    }

                    return false;
                }
                else
                    return true;

                // All messages are joined with "|" into one alert. With displayDialog false the
                // alert is skipped, but the return value still reflects the errors.
                if (errors.Count > 0 && displayDialog)
                    UserDialogs.Instance.Alert(string.Join("|", errors.Select(o => o.Item2).ToList()), "Could not save");
            }

            // Also reached when nothing was dirty, which returns false.
            return errors.Count > 0;
        }

        /// <summary>
        /// Unlike HasUnsavedChanges, this checks every hosted builder page, whether or not it
        /// changed. It returns true only when no page reports a missing required field.
        /// </summary>
        public async Task<bool> AllValidationsPassed(bool displayDialog)
        {
            IBuilderPageModel cont = null;
            var errors = new List<string>();

            foreach (var item in Items)
            {
                if (((ShellMasterDetailContainer)_shell).Pages.ContainsKey(item.Identifier))
                {
                    var d = ((ShellMasterDetailContainer)_shell).Pages[item.Identifier];
                    if (d is NavigationPage np && np.CurrentPage != null && np.CurrentPage.BindingContext is IBuilderPageModel)
                    {
                        cont = np.CurrentPage.BindingContext as IBuilderPageModel;
                        // A page whose changes were ignored is reloaded first, so validation runs
                        // against the stored data.
                        if (cont.ReloadPending)
                            await cont.LoadDetails();

                        var controlsInvalid = await cont.GetMissingRequiredFields();
                        if (controlsInvalid.Count > 0)
                        {
                            errors.Add(
                                $"{item.PageHeader} has {controlsInvalid.Count} field(s) that have validation errors. Please open the form and review the fields"
                            );
                        }
                    }
                }
            }

            if (errors.Count > 0 && displayDialog)
                UserDialogs.Instance.Alert(string.Join("|", errors), "Validation Errors");

            return errors.Count == 0;
        }

        #region Commands
        /// <summary>
        /// Created once and cached. It aborts if unsaved changes block it. It then clears the
        /// selected patient, sends the grouping toggle with false, broadcasts Guid.Empty to refresh
        /// patient views, and rebuilds the consultation-list menu on a background task.
        /// </summary>
        public ICommand PatientListCommand
        {
            get
            {

                if (_patientListCommand == null)
                    _patientListCommand = new Command(async () =>
                    {
                        var unsavedChanges = await HasUnsavedChanges(true, true);
                        if (unsavedChanges)
                            return;

                        _selectedUser.SelectedPatientId = null;

                        MessagingCenter.Send("MasterPageGroupingToggle", "Toggle", false);
                        IsPatientSelected = false;
                        ShowProjects = true;
                        Loading = true;
                        MessagingCenter.Instance.Send<string, Guid>("PatientUpdatedMessage", "RefreshPatientViews", Guid.Empty);
                        await Task.Factory.StartNew(async () =>
                        {
                            // Picks the third metadata entry as the selected item for that
                            // configuration or the patient app, otherwise the second.
                            // FirstOrDefault yields null when there are too few entries.
                            if (Constants.CurrentAppConfigEnvironment.IsFord || _selectedUser.IsPatientApp)
                                ((ShellMasterDetailContainer)_shell).SetListSource(NavigationItemTypes.ContinueConsultationsShellItem, true, ((ShellMasterDetailContainer)_shell).PageMetaData.Skip(2).FirstOrDefault(), true, false);
                            else
                                ((ShellMasterDetailContainer)_shell).SetListSource(NavigationItemTypes.ContinueConsultationsShellItem, true, ((ShellMasterDetailContainer)_shell).PageMetaData.Skip(1).FirstOrDefault(), true, false);


                            // SelectedPatientId is null at this point, so LoadUser takes its
                            // branch for the signed-in user.
                            await LoadUser();

                            Loading = false;
                        });

                        ((ShellMasterDetailContainer)_shell).SetIsPresented(false);
                    });

                return _patientListCommand;
            }
        }

        /// <summary>
        /// Behaves like PatientListCommand, except that the menu is rebuilt with no item
        /// preselected.
        /// </summary>
        public ICommand ScheduledConsultationListCommand
        {
            get
            {

                if (_scheduledConsultationListCommand == null)
                    _scheduledConsultationListCommand = new Command(async () =>
                    {
                        var unsavedChanges = await HasUnsavedChanges(true, true);
                        if (unsavedChanges)
                            return;

                        _selectedUser.SelectedPatientId = null;

                        MessagingCenter.Send("MasterPageGroupingToggle", "Toggle", false);
                        IsPatientSelected = false;
                        ShowProjects = true;
                        Loading = true;
                        MessagingCenter.Instance.Send<string, Guid>("PatientUpdatedMessage", "RefreshPatientViews", Guid.Empty);
                        await Task.Factory.StartNew(async () =>
                        {
                            ((ShellMasterDetailContainer)_shell).SetListSource(NavigationItemTypes.ContinueConsultationsShellItem, true, null, true, false);

                            await LoadUser();

                            Loading = false;
                        });

                        ((ShellMasterDetailContainer)_shell).SetIsPresented(false);
                    });

                return _scheduledConsultationListCommand;
            }
        }

        /// <summary>
        /// The getter builds a new Command on every read instead of caching it. The work runs on
        /// the main thread.
        /// </summary>
        public ICommand HomeCommand
        {
            get => new Command(async () =>
            {
                // Loading is set to true here and cleared once the menu has been rebuilt.
                Loading = true;

                Device.BeginInvokeOnMainThread(async () =>
                {
                    ((ShellMasterDetailContainer)_shell).SetIsPresented(false);

                    IsPatientSelected = false;
                    IsConsultationSelected = false;

                    // Consultation, patient and batch ids are cleared before LoadUser, so it loads
                    // the signed-in user's Person record.
                    _selectedUser.ConsultationId = null;
                    _selectedUser.SelectedPatientId = null;
                    _selectedUser.ConsultationBatchId = null;

                    await LoadUser();

                    ((ShellMasterDetailContainer)_shell).SetListSource(NavigationItemTypes.ContinueConsultationsShellItem, true, null, false, false);

                    Loading = false;
                });
            });
        }


        /// <summary>
        /// Keeps SelectedPatientId but drops the consultation and batch selection. It then switches
        /// the menu to the selected-patient items.
        /// </summary>
        public ICommand PatientCommand
        {
            get
            {

                if (_patientCommand == null)
                    _patientCommand = new Command(async () =>
                    {
                        var unsavedChanges = await HasUnsavedChanges(true, true);
                        if (unsavedChanges)
                            return;

                        _selectedUser.ConsultationId = null;
                        _selectedUser.ConsultationBatchId = null;
                        IsConsultationSelected = false;
                        IsPatientSelected = true;

                        MessagingCenter.Send("MasterPageGroupingToggle", "Toggle", false);

                        ShowProjects = false;
                        Loading = true;

                        await Task.Factory.StartNew(async () =>
                        {
                            ((ShellMasterDetailContainer)_shell).SetListSource(NavigationItemTypes.SelectedPatientShellItem, true, null, true, false);

                            Loading = false;

                            // In the patient app the drawer is left open after switching.
                            if (!_selectedUser.IsPatientApp)
                                ((ShellMasterDetailContainer)_shell).SetIsPresented(false);

                        });
                    });

                return _patientCommand;
            }
        }

        /// <summary>
        /// Clears the progress selection and sends the grouping toggle with true, unlike the other
        /// commands. It then shows the active-consultation menu. The drawer's open state is left
        /// unchanged.
        /// </summary>
        public ICommand ConsultationCommand
        {
            get
            {
                if (_consultationCommand == null)
                    _consultationCommand = new Command(async () =>
                    {
                        var unsavedChanges = await HasUnsavedChanges(true, true);
                        if (unsavedChanges)
                            return;

                        _selectedUser.WoundcareProgressId = null;

                        IsConsultationSelected = true;
                        IsPatientSelected = false;
                        IsProgressSelected = false;

                        MessagingCenter.Send("MasterPageGroupingToggle", "Toggle", true);
                        ShowProjects = false;
                        Loading = true;

                        await Task.Factory.StartNew(async () =>
                        {
                            ((ShellMasterDetailContainer)_shell).SetListSource(NavigationItemTypes.ActiveConsultationShellItem, true, null, true, false);
                            Loading = false;
                        });
                    });

                return _consultationCommand;
            }
        }
        #endregion

        #region Username
        /// <summary>
        /// Ordinal comparison means a change in letter case alone still counts as a change and
        /// raises a notification.
        /// </summary>
        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                if (string.Equals(_userName, value, StringComparison.Ordinal))
                    return;
                _userName = value;
                RaisePropertyChanged(nameof(UserName));
            }
        }
        #endregion

        #region PatientName
        public string PatientName
        {
            get => _patientName;
            set
            {
                if (string.Equals(_patientName, value, StringComparison.Ordinal))
                    return;
                _patientName = value;
                RaisePropertyChanged(nameof(PatientName));
            }
        }
        #endregion

        #region SignOutCommand
        /// <summary>
        /// Cached once. It resets the selection flags and closes the drawer, then deletes the
        /// stored credentials, stops the message broker and unsubscribes from all push topics.
        /// Constructing the FreshNavigationContainer registers it under "AuthStackNav", the name
        /// SwitchOutRootNavigation then looks up, so the container must be created before the
        /// switch.
        /// </summary>
        public ICommand SignOutCommand
        {
            get
            {
                return _signOutCommand ?? (_signOutCommand = new Command(async () =>
                {
                    IsPatientSelected = false;
                    ShowProjects = true;

                    ((ShellMasterDetailContainer)_shell).SetIsPresented(false);

                    await _cred.DeleteCredentials();
                    MessageBrokerImplementation.Stop();
                    Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current.UnsubscribeAll();

                    Xamarin.Forms.Page loginPage = FreshPageModelResolver.ResolvePageModel<SignInPageModel>();
                    _selectedProjectId = Guid.Empty;
                    App.SelectedProjectId = null;

                    var authPageStack = new FreshNavigationContainer(loginPage, "AuthStackNav");
                    CoreMethods.SwitchOutRootNavigation("AuthStackNav");
                }));
            }
        }
        #endregion

        /// <summary>
        /// Not awaited, so the page appears without waiting for the user to load.
        /// </summary>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            IsPatientApp = _selectedUser.IsPatientApp;

            Task.Factory.StartNew(async () =>
            {
                await LoadUser();

                // Sent only after LoadUser completes, so Startup subscribers see the refreshed
                // user data.
                MessagingCenter.Send("Startup", "Startup", true);
            });
        }

        /// <summary>
        /// Only required force if we ever need to explicitly reset all values
        /// but we seem to short circuit all the code, regardless which page
        /// we land on
        /// </summary>
        /// <param name="force"></param>
        /// <returns></returns>
        public async Task LoadUser(bool force = false)
        {
            // Display names are refreshed first because the "New ..." fallback below uses
            // App.PatientDisplayName.
            App.PatientDisplayName = await _selectedUser.GetPatientDisplayName(false);
            App.PatientDisplayNameMultiple = await _selectedUser.GetPatientDisplayName(true);

            // The patient branch reloads only when force is set or the selected patient differs
            // from CurrentUser.Id. Example: if the selected id and CurrentUser.Id are both X and
            // force is false, nothing changes beyond the display names.
            if (_selectedUser.SelectedPatientId != null && (force || _selectedUser.SelectedPatientId != CurrentUser?.Id))
            {
                var personId = _selectedUser.SelectedPatientId ?? _cred.UserId;
                Patient person = await _repo.Database.Table<Patient>().Where(o => personId == o.Id).FirstOrDefaultAsync();

                if (person == null)
                    PatientName = "New " + App.PatientDisplayName;
                else
                    PatientName = person.FirstName + " " + person.LastName;

                // UserName is shown only when the selected patient is the signed-in user.
                UserName = _cred.UserId == personId ? _cred.UserName : null;

                // "person" is the fallback ProfilePicSrc when no record or picture exists.
                CurrentUser = new DBUser
                {
                    ProfilePicSrc = person?.ProfilePicSrc ?? "person",
                    Id = personId
                };
            }
            else if (_selectedUser.SelectedPatientId == null)
            {
                // With no patient selected, personId resolves to _cred.UserId and the record is
                // read from the Person table. This branch always reloads, whatever force is.
                var personId = _selectedUser.SelectedPatientId ?? _cred.UserId;
                Person person = await _repo.Database.Table<Person>().Where(o => personId == o.Id).FirstOrDefaultAsync();

                if (person == null)
                    PatientName = "New " + App.PatientDisplayName;
                else
                    PatientName = person.FirstName + " " + person.LastName;
                UserName = _cred.UserName;
                CurrentUser = new DBUser
                {
                    ProfilePicSrc = person?.ProfilePicSrc ?? "person",
                    Id = personId
                };
            }
        }

        /// <summary>
        /// The result is "v " followed by the platform version string from Xamarin.Essentials.
        /// </summary>
        public string AppVersion
        {
            get
            {
                var v = "";
                return $"v {Xamarin.Essentials.AppInfo.VersionString}{v}";
            }
        }

        /// <summary>
        /// Only LoadUser sets this. Its Id is what LoadUser compares with SelectedPatientId to
        /// decide whether to reload.
        /// </summary>
        public DBUser CurrentUser
        {
            get
            {
                return _currentUser;
            }
            private set
            {
                if (Equals(_currentUser, value))
                    return;
                _currentUser = value;
                RaisePropertyChanged(nameof(CurrentUser));
            }
        }

        /// <summary>
        /// Builds a new six-item list on every read: one ContactEntity followed by five
        /// RecieverEntity&lt;string&gt; items holding "Test".
        /// </summary>
        public List<object> Source => new List<object>
            {
                new ContactEntity(),
                new RecieverEntity<string>("Test"),
                new RecieverEntity<string>("Test"),
                new RecieverEntity<string>("Test"),
                new RecieverEntity<string>("Test"),
                new RecieverEntity<string>("Test"),

            };


        /// <summary>
        /// Returns whether the practitioner is online. An online reply resets the counter and
        /// reports online. Example: starting from 0, the first offline reply only raises the
        /// counter to 1, and the second sees 1, reports offline and raises it to 2.
        /// </summary>
        private async Task<bool> PerformHeartBeatCall(Guid consultationId)
        {
            var heartBeatStatusAPI = await _webApi.PostAsync<HeartbeatStatusDTO>(string.Format("api/consultation/heartbeat/{0}", consultationId));
            if (heartBeatStatusAPI.Data is HeartbeatStatusDTO heartbeatData)
            {
                if (heartbeatData.PractitionerOnline)
                {
                    practitionerOfflineCount = 0;
                    _patientPractitionerConnectivityHandler.InvokePractitionerOnline();
                }
                else if (!heartbeatData.PractitionerOnline)
                {
                    // This is a counter to filter out practitioner details during  temp network lost/fail situations.
                    if (practitionerOfflineCount > 0)
                    {
                        _patientPractitionerConnectivityHandler.InvokePractitionerOffline();
                    }
                    practitionerOfflineCount++;
                }

                return heartbeatData.PractitionerOnline;
            }
            else
            {
                // A reply without heartbeat data returns false without notifying. It still raises
                // the counter, so the next offline reply will notify.
                practitionerOfflineCount++;
                return false;
            }
        }

        /// <summary>
        /// Reads the static value on App, so this property raises no change notification of its
        /// own.
        /// </summary>
        public string PatientDisplayName => App.PatientDisplayName;

        /// <summary>
        /// Recieves a request from the sync provider, to resync with the server due to config changes
        /// </summary>
        private async Task<ISyncActionWithData> ReinitialiseApp2(SyncAction o)
        {
            // A request that arrives while a reload is running reports success without doing
            // anything.
            if (ReloadRequested)
                return new SyncActionWithData() { Success = true };

            var force = false;
            // ExtraData must parse as a boolean string such as "true". Anything else leaves force
            // false.
            if (o.ExtraData is string extraData && bool.TryParse(extraData, out var forc))
            {
                force = forc;
            }

            // Probes the services API on port 80 with a 5000 ms timeout. If it fails, the method
            // returns Success false before ReloadRequested is set.
            if (!await CrossConnectivity.Current.IsRemoteReachable(TokenClientService.Configuration.ServicesApi, 80, 5000))
            {
                return new SyncActionWithData() { Success = false };
            }

            // The flag stays set through the initial sync, the background sync trigger and the
            // reload popup, so repeated requests are skipped until all three finish.
            ReloadRequested = true;
            await new DorveLor.Bootstrap.InitialSync().Run(false);
            _repo.TriggerBackgroundSync();
            await TriggerReloadAppPopup(force);
            ReloadRequested = false;
            return new SyncActionWithData() { Success = true };
        }

        /// <summary>
        /// An async void handler. The object argument is unboxed to Guid. The consultation is
        /// pushed to the server together with the requested workflow status value 12.
        /// </summary>
        async void WorkflowInterimStatusUpdate(object sender, object o)
        {
            Guid consultationId = (Guid)o;
            UserDialogs.Instance.Toast("Requesting chat...");
            var consultation = await _repo.Database.Table<Consultation>().Where(q => q.Id == consultationId).FirstOrDefaultAsync();
            //Before WorkFlow Changed push changes to backend.
            var successUploaded = await _webApi.PostAsync<object>(string.Format("api/workflow/updateAutoWorkflow?consultationId={0}&workflowStatusId={1}", consultationId, 12), consultation);
            if (successUploaded.Success)
            {
                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // The local WorkFlowId is set to the same value only after the server accepts
                    // it. The change is then saved and the consultation is reselected through a
                    // message.
                    consultation.WorkFlowId = 12;
                    await _repo.InsertOrUpdate(consultation);
                    MessagingCenter.Instance.Send("PatientSelectedMessage", "SelectedConsultation",
                        new SelectedConsultationModel(consultation.PatientId, consultation.Id));
                });
            }
            else
            {
                UserDialogs.Instance.Toast("Failed to update status");
                // On failure, a SyncAction marked FromBroker and naming this consultation's type
                // and id is handed to SyncData.
                var sync = new SyncAction
                {
                    FromBroker = true,
                    MobileDbType = nameof(Consultation),
                    Type = typeof(Consultation).AssemblyQualifiedName,
                    AffectedId = consultation.Id
                };

                await _sync.SyncData(new List<SyncAction> { sync });
                return;
            }
        }
    }

}
