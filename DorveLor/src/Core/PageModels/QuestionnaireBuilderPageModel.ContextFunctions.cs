/*
 * Tracks edits to a questionnaire form's control values and carries out the named actions that
 * form buttons trigger. When a value in ControlValues changes, ControlValues_PropertyChanged
 * compares it with its InitialControlValues baseline and adds the key to DirtyControls or removes
 * it. It also runs any per-control validation and linked date-picker update, then recomputes
 * IsButtonsEnabled on the main thread. InitializeContextFunctions registers async handlers in
 * ContextFunctions by name; each takes one object argument and returns a Task<bool>. Location
 * permission requests, the background GPS fix, focusing the first control and closing the modal
 * page are smaller helpers.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Linq;
using CYVOVAN.Core.Models.Mobile;
using System.Collections.Generic;
using System.Threading.Tasks;
using FreshMvvm;
using Torretec.Interfaces;
using Repository.Models.ViewModels;
using static Repository.Constants;
using System.Diagnostics;
using Torretec.Common.Sync;
using PCLStorage;
using Acr.UserDialogs;
using DorveLor.Providers.Interfaces;
using Repository.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Torretec.Common.FormBuilder;
using Torretec.Common.FormBuilder.Interfaces;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Permission = Plugin.Permissions.Abstractions.Permission;
using System.Collections.ObjectModel;
using System.ComponentModel;
using DorveLor.Core.Navigation.Containers;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Plugin.Geolocator.Abstractions;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace DorveLor.Core.PageModels
{
    public partial class QuestionnaireBuilderPageModel : FreshBasePageModel, ITorretecFormBuilderContext, IBuilderPageModel
    {
        /// <summary>
        /// Plain data holder with an identifier, name, description and code; it has no behaviour of
        /// its own.
        /// </summary>
        public class MedicineSearch
        {
            public Guid Id { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public string Code { get; set; }
        }

        /// <summary>
        /// Holds only the PINUnique flag.
        /// </summary>
        public class PatienPINValidateResult
        {
            public bool PINUnique { get; set; }
        }

        private void ControlValues_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The key is taken from the property name by dropping its last character and removing
            // "Item[". For example, "Item[abc]" becomes "Item[abc" and then "abc".
            try
            {
                // Normally the key in the PropertyChanged is "Item[key]" - so fix it
                var key = e.PropertyName.Substring(0, e.PropertyName.Length - 1).Replace("Item[", "");

                // This is nullable because the scalar comparison below yields null when the
                // current value is null. Only a value of true counts as dirty, so null behaves
                // like false.
                bool? dataDirty = false;

                // A property name that does not reduce to a stored key ends handling here, and
                // DirtyControls and the buttons are left unchanged.
                if (!ControlValues.ContainsKey(key))
                {
                    return;
                }


                // Ignore special cases
                if (key == FixedControlIds.SaveTriggered)
                    return;
                else if (ControlValues[key] != null && ControlValues[key].GetType() == typeof(List<Tuple<PhotoPageModelItem, Position>>))
                {
                    var newValues = (List<Tuple<PhotoPageModelItem, Position>>)ControlValues[key];
                    // Without a baseline, the list is compared with itself, so it can never become
                    // dirty. A difference in count decides the result at once; otherwise both
                    // lists are serialized to JSON and the strings are compared.
                    var oldValues = InitialControlValues.ContainsKey(key) ? (List<Tuple<PhotoPageModelItem, Position>>)InitialControlValues[key] : newValues;
                    if (newValues.Count != oldValues.Count)
                        dataDirty = true;
                    if (dataDirty != true)
                        dataDirty = JsonConvert.SerializeObject(newValues) != JsonConvert.SerializeObject(oldValues);
                }
                else if (ControlValues[key] != null && ControlValues[key].GetType() == typeof(PhotoPageModelItem))
                {
                    var newValue = (PhotoPageModelItem)ControlValues[key];

                    // A null or empty-string baseline is replaced with a blank PhotoPageModelItem,
                    // so the cast below succeeds and a new photo is compared with an empty item.
                    if (InitialControlValues[key] == null || InitialControlValues[key].ToString() == "")
                        InitialControlValues[key] = new PhotoPageModelItem();

                    var oldValue = InitialControlValues.ContainsKey(key) ? (PhotoPageModelItem)InitialControlValues[key] : new PhotoPageModelItem();

                    // A different Path is enough to mark the value dirty. Otherwise the whole item
                    // is compared through its JSON form.
                    if (newValue.Path != oldValue.Path)
                        dataDirty = true;

                    if (dataDirty != true)
                        dataDirty = JsonConvert.SerializeObject(newValue) != JsonConvert.SerializeObject(oldValue);
                }
                else if (ControlValues[key] != null && ControlValues[key].GetType() == typeof(ObservableCollection<MultiInstanceModel>))
                {
                    var newValues = (ObservableCollection<MultiInstanceModel>)ControlValues[key];

                    // A missing or empty baseline becomes an empty collection, so any instance
                    // added later makes the counts differ.
                    if (InitialControlValues[key] == null || InitialControlValues[key].ToString() == "")
                        InitialControlValues[key] = new ObservableCollection<MultiInstanceModel>();

                    var oldValues = InitialControlValues.ContainsKey(key) ? (ObservableCollection<MultiInstanceModel>)InitialControlValues[key] : newValues;

                    if (newValues.Count != oldValues.Count)
                        dataDirty = true;

                    if (dataDirty != true)
                        dataDirty = JsonConvert.SerializeObject(newValues) != JsonConvert.SerializeObject(oldValues);
                }
                else
                {
                    if (InitialControlValues.ContainsKey(key) && ControlValues.ContainsKey(key))
                        dataDirty = !ControlValues[key]?.ToString().ToLower().Equals(InitialControlValues[key]?.ToString().ToLower());
                    else if (key.Length > 36)
                    {
                        // The first 36 characters, the length of a hyphenated Guid string, are
                        // treated as the key of a parent multi-instance control. A change inside
                        // one instance is then judged by comparing the whole parent collection.
                        var suffix = key.Substring(0, 36);
                        if (InitialControlValues.ContainsKey(suffix))
                        {
                            if (ControlValues[suffix] != null && ControlValues[suffix].GetType() == typeof(ObservableCollection<MultiInstanceModel>))
                            {
                                var newValues = (ObservableCollection<MultiInstanceModel>)ControlValues[suffix];
                                // If the baseline is missing or is not a collection, the current
                                // collection stands in for it, so this path reports nothing as
                                // dirty.
                                var oldValues = InitialControlValues.ContainsKey(suffix) && InitialControlValues[suffix] != null && InitialControlValues[suffix].GetType() == typeof(ObservableCollection<MultiInstanceModel>) ? (ObservableCollection<MultiInstanceModel>)InitialControlValues[suffix] : newValues;
                                if (newValues.Count != oldValues.Count)
                                    dataDirty = true;

                                if (dataDirty != true)
                                {
                                    // ReferenceLoopHandling.Ignore lets Json.NET skip
                                    // self-references inside the instances instead of failing on
                                    // them.
                                    var newData = JsonConvert.SerializeObject(newValues, new JsonSerializerSettings() { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
                                    var oldData = JsonConvert.SerializeObject(oldValues, new JsonSerializerSettings() { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
                                    dataDirty = newData != oldData;
                                }
                            }
                        }
                    }
                }



                // The registered validation runs on every change to its key, whether or not the
                // value ended up dirty, and it receives null.
                if (CustomOnPropertyChangedValidations.ContainsKey(key))
                {
                    CustomOnPropertyChangedValidations[key].Invoke(null);
                }

                

                if (Guid.TryParse(key, out Guid parsedGuid) && LinkedPropertyItemSetting.ContainsKey(parsedGuid))
                {
                    var controls = LinkedPropertyItemSetting[parsedGuid];
                    if (controls != null && controls.Count > 0)
                    {
                        // The linked date-picker update runs on a separate task and is not
                        // awaited, so this handler continues at once.
                        _ = Task.Factory.StartNew(async () =>
                        {
                            await SetDatePickerMinValue(controls);
                        });
                    }
                }

                // A dirty key is added; otherwise the key is removed if it is present. The later
                // DidDataChange call depends on this set.
                if (dataDirty == true)
                    DirtyControls.Add(key);
                else
                    if (DirtyControls.FirstOrDefault(o => o == key) != null)
                        DirtyControls.Remove(DirtyControls.FirstOrDefault(o => o == key));

                // IsButtonsEnabled is set on the main thread, since a change can arrive from any
                // thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsButtonsEnabled = DidDataChange();
                });
            }
            catch (Exception)
            {
                // Any failure stops in the debugger when one is attached and is otherwise ignored,
                // so the dirty state may stay as it was.
                Debugger.Break();
            }
        }

        /// <summary>
        /// Refreshes the can-execute state of the Cancel and Add commands
        /// </summary>
        private void RaiseButtonStateChanged()
        {
            // ChangeCanExecute runs on the UI thread. Both commands must be Command instances, or
            // the casts throw.
            Device.BeginInvokeOnMainThread(() =>
            {
                ((Command)CancelCommand).ChangeCanExecute();
                ((Command)AddNewItemCommand).ChangeCanExecute();
            });
        }

        /// <summary>
        /// Just a simple method that returns only when we have a gps fix
        /// </summary>
        /// <returns></returns>
        public async Task<Location> GetLocation()
        {
            try
            {
                System.Console.WriteLine("Getting location...");
                // Requests the best accuracy with a 30-second timeout. The method returns null if
                // no location arrives or any exception is raised.
                var request = new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(30));
                var location = await Geolocation.GetLocationAsync(request);
                return location;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        #region ITorretecFormBuilderContext methods
        /// <summary>
        /// Explicit interface implementation that reads and writes the page model's own
        /// CoreMethods.
        /// </summary>
        IPageModelCoreMethods ITorretecFormBuilderContext.CoreMethods { get => CoreMethods; set => CoreMethods = value; }
        #endregion


        

        private async void InitLocation()
        {
            // Only the permissions that are not yet granted are collected and then requested
            // together in one prompt.
            var permissionsToRequest = new List<Permission>();
            var locationState = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
            if (locationState != PermissionStatus.Granted)
                permissionsToRequest.Add(Permission.Location);

            var locationWhenInUseState = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.LocationWhenInUse);
            if (locationWhenInUseState != PermissionStatus.Granted)
                permissionsToRequest.Add(Permission.LocationWhenInUse);

            if (permissionsToRequest.Count > 0)
                await CrossPermissions.Current.RequestPermissionsAsync(permissionsToRequest.ToArray());

            // After the request, either Location or LocationWhenInUse being granted is enough to
            // continue.
            var enabled = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location) == PermissionStatus.Granted;

            if (!enabled)
                enabled = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.LocationWhenInUse) == PermissionStatus.Granted;


            if (enabled)
                _currentLocationTask = await Task.Factory.StartNew(() => GetLocation());
        }


        private async Task RefreshBanners()
        {
            // Runs SetBanners synchronously; the returned task is already complete.
            SetBanners();
        }

        /// <summary>
        /// Registers this page's context functions, which form buttons call by name; the SOS button calls EmergencyButton.
        /// </summary>
        public void InitializeContextFunctions()
        {
            // Keys made with nameof match the method names, so renaming a method also changes the
            // name that forms must use to call it.
            ContextFunctions.Add(nameof(QueueExcelModalitySync), QueueExcelModalitySync);
            ContextFunctions.Add(nameof(NavigateNext), NavigateNext);
            ContextFunctions.Add("EmergencyButton", CallEmergencyNumber);
            ContextFunctions.Add(nameof(GoHome), GoHome);
            ContextFunctions.Add(nameof(ShowCoordinatorDashboard), ShowCoordinatorDashboard);
            ContextFunctions.Add(nameof(ForceGoHome), ForceGoHome);
            ContextFunctions.Add(nameof(OpenCabinetDocument), OpenCabinetDocument);
            ContextFunctions.Add(nameof(SetSaveTriggered), SetSaveTriggered);
        }

        private async Task<bool> QueueExcelModalitySync(object o)
        {
            // Queues a custom sync action of type TBExcelModality for the current consultation, at
            // priority 2, with unlimited retries and allowed offline.
            var ts = new SyncAction
            {
                CustomSyncType = "TBExcelModality",
                AffectedId = ConsultationId,
                FromBroker = false,
                Priority = 2,
                AllowInfiniteRetries = true,
                AllowOffline = true
            };
            // The action is inserted before the background sync is triggered, so that sync run can
            // pick it up.
            await _repo.Insert(ts);
            _repo.TriggerBackgroundSync();
            return true;
        }
        private async Task<bool> NavigateNext(object o)
        {
            // ReloadPending is set before the shell moves to the next item. _shell must be a
            // ShellMasterDetailContainer, or the cast throws.
            ReloadPending = true;
            ((ShellMasterDetailContainer)_shell).NavigateNextItem();
            return true;
        }

        private async Task<bool> CallEmergencyNumber(object o)
        {
            // Call directly - without prompt
            if (_patientCreds.ConsultationReadOnly)
                return false;

            // Dialer errors are swallowed, and true is returned even if no call was placed.
            try
            {
                PhoneDialer.Open(ProjectSpecificSettings.EmergencyNumber);
            }
            catch (ArgumentNullException anEx)
            {
                // Number was null or white space
            }
            catch (FeatureNotSupportedException ex)
            {
                // Phone Dialer is not supported on this device.
            }
            catch (Exception ex)
            {
                // Other error has occurred.
            }
            return true;
        }

        /// <summary>
        /// Checks whether the control's ControlId appears among the group's CustomRequiresValues;
        /// the list of ids is rebuilt on every call.
        /// </summary>
        private bool HasCustomRequiresValue(TorretecControl o) => QuestionnaireGroup.CustomRequiresValues.Select(z => z.ControlId).ToList().Contains(o.ControlId);

        private bool HasNoCustomRequiresValue(TorretecControl o) => !QuestionnaireGroup.CustomRequiresValues.Select(z => z.ControlId).ToList().Contains(o.ControlId);

        private async Task<bool> GoHome(object o)
        {
            // A read-only consultation blocks this, returning false; ForceGoHome does the same
            // navigation without this check.
            if (_patientCreds.ConsultationReadOnly)
                return false;

            HidePopups();

            ((MainMasterPageModel)((ShellMasterDetailContainer)_shell)._menuPage.BindingContext).HomeCommand.Execute(null);
            return true;
        }

        private async Task<bool> ShowCoordinatorDashboard(object o)
        {
            HidePopups();

            // MasterLoading is set before the shell's list source is switched to the coordinator
            // dashboard and the menu flags are updated.
            MasterLoading = true;

            ((ShellMasterDetailContainer)_shell).SetListSource(NavigationItemTypes.ProjectCoordinatorDashboard, true, null, false, true);
            ((MainMasterPageModel)((ShellMasterDetailContainer)_shell)._menuPage.BindingContext).IsPatientSelected = true;
            ((MainMasterPageModel)((ShellMasterDetailContainer)_shell)._menuPage.BindingContext).ShowProjects = false;
            return true;
        }

        private async Task<bool> ForceGoHome(object o)
        {
            HidePopups();

            ((MainMasterPageModel)((ShellMasterDetailContainer)_shell)._menuPage.BindingContext).HomeCommand.Execute(null);
            return true;
        }

        private async Task<bool> OpenCabinetDocument(object cabinetId)
        {

            HidePopups();
            
            // Only a Guid argument does anything; any other argument falls through and still
            // returns true.
            if (cabinetId is Guid docId)
            {
                // Two lookups are needed: the cabinet entry is found by its Id, then its document
                // is found through DigitalCabinetDocumentId.
                var digitalCabinet = await _repo.Database.Table<DigitalCabinet>().Where(o => o.Id == docId).FirstOrDefaultAsync();
                if (digitalCabinet != null)
                {
                    var doc = await _repo.Database.Table<DigitalCabinetDocument>().Where(o => o.Id == digitalCabinet.DigitalCabinetDocumentId).FirstAsync();
                    if (doc != null)
                    {
                        // The document's stored file path is handed to the platform launcher as a
                        // read-only file.
                        await Xamarin.Essentials.Launcher.OpenAsync(new OpenFileRequest { File = new ReadOnlyFile(doc.FilePath) });
                    }
                    else
                        UserDialogs.Instance.Toast("Document not found");

                }
                else
                    UserDialogs.Instance.Toast("Document not found");
            }

            return true;
        }


        /// <summary>
        /// Sets the save trigger value without raising the control change handler
        /// </summary>
        private async Task<bool> SetSaveTriggered(object o)
        {
            // The handler is detached so that writing "0" does not run change tracking, and it is
            // reattached right after the write.
            ControlValues.PropertyChanged -= ControlValues_PropertyChanged;
            ControlValues[FixedControlIds.SaveTriggered] = "0";
            ControlValues.PropertyChanged += ControlValues_PropertyChanged;
            return true;
        }

        private async void FocusFirstControl()
        {
            // Focuses the first child of the form and scrolls it to the top of the scroll view
            // without animation. Any exception is ignored.
            if (FormBuilder.MainStack.Children?.Count > 0)
            {
                try
                {
                    var firstChild = FormBuilder.MainStack.Children?.FirstOrDefault();

                    if (firstChild != null && !firstChild.IsFocused)
                    {
                        firstChild.Focus();

                        await FormBuilder.MainScroll?.ScrollToAsync(firstChild, ScrollToPosition.Start, false);
                    }
                }
                catch
                {
                    // Not required.
                }
            }
        }


        private async void ClosePage()
        {
            // Pops this page model as a modal page with animation, passing null back to the
            // previous page model.
            await CoreMethods.PopPageModel(null, modal: true, animate: true);
        }

    }

    
}
