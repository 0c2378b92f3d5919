/*
 * Handles saving and leaving the profile builder form. HomeCommand checks for unsaved edits, then
 * goes back to the right list or home page. AddNewItemCommand validates the form, writes
 * CurrentItem through _repo, adds the related rows each item type needs, and then returns home.
 * Dirty tracking depends on SetupControlValues, which snapshots ControlValues into
 * InitialControlValues and hooks ControlValues_PropertyChanged, so DirtyControls and DidDataChange
 * only reflect edits made after it runs. GetMissingRequiredFields gathers form builder errors and
 * missing compulsory fields for the save path. Exceptions thrown inside the save all reach one
 * catch, which hides the save spinner and shows the message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Mail;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using CYVOVAN.Core.Models;
using CYVOVAN.Core.Models.Mobile;
using DorveLor.Core.Navigation.Containers;
using DorveLor.Providers.Interfaces;
using Torretec.Common;
using Torretec.Common.Formbuiler.Controls;
using Torretec.Common.FormBuilder;
using Torretec.Common.FormBuilder.Models;
using Torretec.Common.Sync;
using Torretec.Interfaces;
using Newtonsoft.Json;
using Repository;
using static Repository.Constants;
using Repository.Interfaces;
using Repository.Models;
using Repository.Models.ViewModels;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using View = Xamarin.Forms.View;

namespace DorveLor.Core.PageModels
{
    public partial class ProfileBuilderPageModel :  FreshMvvm.FreshBasePageModel, Torretec.Common.FormBuilder.Interfaces.ITorretecFormBuilderContext, IBuilderPageModel
    {
        /// <summary>
        /// A new Command is built each time this property is read. When DirtyControls holds keys,
        /// the user chooses from an action sheet; with no recorded edits, it navigates straight
        /// away.
        /// </summary>
        public ICommand HomeCommand
        {
            get
            {
                return new Command(async a =>
                {
                    var navHome = false;
                    // DidDataChange only sees edits that ControlValues_PropertyChanged recorded
                    // since the last SetupControlValues call.
                    if (DidDataChange())
                    {
                        var res = await UserDialogs.Instance.ActionSheetAsync("Unsaved changes", "Cancel", null,
                            null, "Save Changes", "Ignore Changes");
                        // Saving hands over to AddNewItemCommand, which runs HomeCommand itself
                        // once the save gets that far, so this path returns without navigating.
                        if (res == "Save Changes")
                        {
                            var missingFields = await GetMissingRequiredFields();
                            AddNewItemCommand.Execute(null);
                            navHome = false;
                            return;
                        }

                        // Cancel keeps the user on the form with their edits intact.
                        if (res == "Cancel")
                        {
                            navHome = false;
                        }
                        else
                        {
                            // Any other answer, including Ignore Changes, drops the recorded edits
                            // and sets ReloadPending before navigating away.
                            DirtyControls.Clear();
                            ReloadPending = true;
                            navHome = true;
                        }
                    }
                    else
                    {
                        navHome = true;
                    }

                    // The side menu is closed before any navigation.
                    if (navHome)
                    {
                        ((ShellMasterDetailContainer) _shell).SetIsPresented(false);
                        // Leaving a wound form clears the selected wound id and shows the list
                        // page whose metadata Identifier is Wounds, with the menu switched from
                        // progress to consultation.
                        if (PageSetup != null && PageSetup.Item1.Type == typeof(WoundcareWound))
                        {
                            _selectedUser.WoundcareWoundId = null;
                            var selectedPage = ((ShellMasterDetailContainer) _shell).PageMetaData.ToList()
                                .FirstOrDefault(o => o.Identifier == "Wounds");
                            ((ShellMasterDetailContainer) _shell).SetListSource(NavigationItemTypes.List, true, selectedPage, false,
                                false);
                            ((MainMasterPageModel) ((ShellMasterDetailContainer) _shell)._menuPage.BindingContext).IsProgressSelected = false;
                            ((MainMasterPageModel) ((ShellMasterDetailContainer) _shell)._menuPage.BindingContext).IsConsultationSelected = true;
                        }
                        else if (PageSetup != null && PageSetup.Item1.Type == typeof(WoundcareProgres))
                        {
                            // Same as the wound case, but it clears the progress id and shows the
                            // Progresses list instead.
                            _selectedUser.WoundcareProgressId = null;
                            var selectedPage = ((ShellMasterDetailContainer) _shell).PageMetaData.ToList()
                                .FirstOrDefault(o => o.Identifier == "Progresses");
                            ((ShellMasterDetailContainer) _shell).SetListSource(NavigationItemTypes.List, true, selectedPage, false,
                                false);
                            ((MainMasterPageModel) ((ShellMasterDetailContainer) _shell)._menuPage.BindingContext).IsProgressSelected = false;
                            ((MainMasterPageModel) ((ShellMasterDetailContainer) _shell)._menuPage.BindingContext).IsConsultationSelected = true;
                        }
                        else if (_selectedUser.IsPatientApp ||
                                 _selectedUser.SelectedPatientId == Guid.Empty)

                        {
                            ((ShellMasterDetailContainer) _shell).NavigateHome();
                        }
                        else
                        {
                            ((ShellMasterDetailContainer) _shell).NavigatePatientHome();
                        }
                    }
                });
            }
        }

        private int getIdentifierOrDefault(Patient o)
        {
            // The project prefix and dash are stripped and the rest is parsed. A remainder that
            // is not a number, such as A1-2 of another prefix, gives 0.
            return int.TryParse(o.PublicIdentifier.Replace(_cred.UniquePerProjectIdentifier + "-", ""), out var number) ? number : 0;
        }

        /// <summary>
        /// Cached in _newItem, so every read returns the same Command, which lets
        /// RaiseButtonStateChanged refresh its CanExecute. The command can run only while
        /// IsButtonsEnabled is true.
        /// </summary>
        public ICommand AddNewItemCommand
        {
            get
            {
                return _newItem ?? (_newItem = new Command(async a =>
                {
                    try
                    {
                        // Reset to 0 so the wait loop further down only counts validation errors
                        // reported after this point.
                        IndependantControlValidator.ValidationErrorCount = 0;
                        var missingFields = await GetMissingRequiredFields();

                        // Only entries whose ErrorOnly is null or false block here. One such field
                        // is named in the message, and several give a count. Each throw jumps to
                        // the catch at the end, which shows the text as an alert.
                        if (missingFields.Count(o => o.ErrorOnly == null || o.ErrorOnly == false) == 1)
                            throw new Exception(
                                $"Please set field '{missingFields[0].FormattedLabelWithEmptySentence}' to a valid value");
                        else if (missingFields.Count(o => o.ErrorOnly == null || o.ErrorOnly == false) > 1)
                            throw new Exception(
                                $"Please fill in all fields. {missingFields.Where(o => o.ErrorOnly == null || o.ErrorOnly == false).Count()} Fields are missing/invalid");

                        // Patient forms carry an identification type control and a number control,
                        // both found by property path. The number entry is validated first, and
                        // the duplicate patient check runs only when that leaves no validation
                        // message.
                        var identificationTypeIdControl = TorretecControls.FirstOrDefault(o =>
                            o.PropertyName == $"{nameof(CurrentItem)}.{nameof(Patient.IdentificationTypeId)}");
                        var identificationNoControl = TorretecControls.FirstOrDefault(o =>
                            o.PropertyName == $"{nameof(CurrentItem)}.{nameof(Patient.IdentificationNo)}");
                        if (identificationTypeIdControl != null)
                        {
                            // FormBuilder.ViewControls maps a BindingControlId to its rendered
                            // view; when the number control has no view, both identification
                            // checks are skipped.
                            var known = FormBuilder.ViewControls.ContainsKey(identificationNoControl.BindingControlId);
                            if (known)
                            {
                                try
                                {
                                    // Running the entry's ValidateCommand brings its
                                    // ValidationMessage up to date before it is read below; any
                                    // failure here is ignored.
                                    var view = FormBuilder.ViewControls[identificationNoControl.BindingControlId];
                                    ((DynamicEntry) view).ValidateCommand.Execute(null);
                                }
                                catch (Exception e)
                                {
                                }

                                try
                                {
                                    var view = FormBuilder.ViewControls[identificationNoControl.BindingControlId];
                                    // hasValEmptyCheck is true when the entry shows any validation
                                    // message, which skips the duplicate patient lookup.
                                    var hasValEmptyCheck =
                                        !string.IsNullOrWhiteSpace(((DynamicEntry) view).txtEntryControl
                                            .ValidationMessage);

                                    if (!hasValEmptyCheck)
                                    {
                                        // An exception from this check is caught by the empty
                                        // catch below, so on its own it does not stop the save.
                                        await ValidatePatientNotExists(
                                            (Guid?) ControlValues[identificationTypeIdControl.BindingControlId],
                                            ControlValues[identificationNoControl.BindingControlId]?.ToString());
                                    }
                                }
                                catch (Exception e)
                                {
                                }
                            }
                        }

                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                //to fix last input not registering as focus lost event is not being called
                                try
                                {
                                    // Focusing the first child of MainStack moves focus off the
                                    // last edited entry; any exception raised while doing so is
                                    // ignored.
                                    if (FormBuilder.MainStack.Children?.Count > 0)
                                    {
                                        var firstItem = FormBuilder.MainStack.Children.FirstOrDefault();
                                        if (firstItem != null && firstItem.IsFocused == false)
                                            firstItem.Focus();
                                    }
                                }
                                catch (Exception e)
                                {
                                }
                            });
                        }

                        //give input boxes a moment to trigger focuschanged event and process input
                        await Task.Delay(250);

                        //debounce on IndependantControlValidator.ValidationErrorCount
                        var trysAfterWaiting = 7;
                        // Fields are gathered again after the 250 ms pause, so values committed
                        // when an entry loses focus are included.
                        missingFields = await GetMissingRequiredFields();
                        // Worked trace: while ValidationErrorCount stays above 0, each outer pass
                        // waits seven times 205 ms, about 1.4 s. The counter runs from 7 down to
                        // 2, so after six passes, about 8.6 s, the pass with 1 left throws. If
                        // missingFields holds any entry, error-only ones included, the first inner
                        // wait throws after 205 ms.
                        while (IndependantControlValidator.ValidationErrorCount > 0 && trysAfterWaiting > 0)
                        {
                            if (trysAfterWaiting <= 1)
                            {
                                throw new Exception(
                                    "Please fill in all fields. There are background validations running on fields. Try again after a second");
                            }

                            //input validator likes to be a bit slow
                            var trysAtATime = 7;
                            while (trysAtATime > 0)
                            {
                                await Task.Delay(205);
                                if (missingFields.Count > 0)

                                {
                                    throw new Exception(
                                        "Please fill in all fields. There are background validations running on fields. Try again after a second");
                                }

                                trysAtATime--;
                            }

                            trysAfterWaiting--;
                        }

                        // Same blocking rule as the first check, applied to the list gathered
                        // after the pause.
                        if (missingFields.Count(o => o.ErrorOnly == null || o.ErrorOnly == false) == 1)
                            throw new Exception(
                                $"Please set field '{missingFields[0].FormattedLabelWithEmptySentence}' to a valid value");
                        else if (missingFields.Count(o => o.ErrorOnly == null || o.ErrorOnly == false) > 1)
                            throw new Exception(
                                $"Please fill in all fields. {missingFields.Count} Fields are missing/invalid");


                        // Repository tracking is switched off for the writes below and turned back
                        // on after the downstream records are written.
                        var typeTrackingChange = _repo.Track;
                        _repo.Track = false;

                        // For items that carry a practice, the OrgUserPractice row with the
                        // selected user's OrgUserPracticeId is deleted before the item is written.
                        // A new link row is added after the item.
                        if ((CurrentItem as IPracticeId) != null)
                        {
                            await _repo.Database.ExecuteScalarAsync<int>(
                                $"delete from {nameof(OrgUserPractice)} where Id = ?",
                                _selectedUser.OrgUserPracticeId);
                        }

                        if (CurrentItem is WoundcareWoundProgres)
                        {
                            Repository.Helpers.Helpers.FixIncorrectWoundProgresses(_repo);
                        }
                        
                        
                        // A contact must be flagged for at least one of emergency contact,
                        // follow-up call or Ndoh update; all three false rejects the save.
                        if (CurrentItem is Contact co)
                        {
                            if (co.EmergencyContact == false && co.FollowUpCall == false && co.NdohUpdate == false)
                            {
                                throw new Exception("At least one of Emergency contact, Followup call or Ndoh update needs to be true");
                            }
                        }

                        //past date validation
                        if (CurrentItem is IPersonWithPastDate && !_selectedUser.HasDeveloperMode)
                        {
                            // Developer mode skips this cutoff for IPersonWithPastDate items only;
                            // the progress and X-ray checks below have no such bypass.
                            var current = CurrentItem as IPersonWithPastDate;
                            var currentDatestamp = current.Datestamp;
                            // Example for a save at 09:00 on day 10: AddDays(-6) gives 09:00 on
                            // day 4. A datestamp on day 4 has Date at midnight, which is earlier,
                            // so it is rejected, while one on day 5 passes.
                            if (currentDatestamp.Date < DateTime.Now.AddDays(-6))
                            {
                                throw new Exception("Records can only be captured within 7 days!");
                            }
                        }

                        // Progress records face the same cutoff only when TreatmentComplete is
                        // true; X-ray records below face it always.
                        if (CurrentItem is WoundcareProgres p)
                        {
                            if (p.TreatmentComplete == true && p.Datestamp.Date < DateTime.Now.AddDays(-6))
                            {
                                throw new Exception("Progress records can only be captured within 7 days");
                            }
                        }
                        if (CurrentItem is WoundcareXray p2)
                        {
                            if (p2.Datestamp.Date < DateTime.Now.AddDays(-6))
                            {
                                throw new Exception("Progress records can only be captured within 7 days");
                            }
                        }

                        // Runs just before InsertOrUpdate, so the write sees the item as
                        // FormBuilder leaves it; with no FormBuilder, this step is skipped.
                        FormBuilder?.SetPropertyValues();
                        // CurrentItem itself is written here. The branches after it add or update
                        // related rows.
                        await _repo.InsertOrUpdate(CurrentItem, true, false);
                        if (CurrentItem is IPracticeId)
                        {
                            // The link row reuses the saved item's Id, so practice items must also
                            // implement IGuidPrimaryKey. Default is left false for this row.
                            await _repo.InsertOrUpdate(new OrgUserPractice()
                            {
                                Id = (CurrentItem as IGuidPrimaryKey).Id,
                                PracticeId = (CurrentItem as IPracticeId).PracticeId,
                                OrgUserId = _selectedUser.OrgUser.Id,
                                Default = false, //could be this along the way when default is unknown but patient has records
                                DateCreated = DateTime.Now,
                                DateUpdated = DateTime.Now,
                            }, true, false);
                            // Background sync starts once the item and its link row are both
                            // written.
                            _repo.TriggerBackgroundSync();

                            // For patients, the selected user is initialised on the new patient.
                            // Then another link for the same practice and user, with a different
                            // Id, is looked up; if none exists, a default link is inserted without
                            // setting an Id.
                            if (CurrentItem is ISelectablePatient)
                            {
                                var patient = (ISelectablePatient) CurrentItem;
                                await _selectedUser.Initialise(_repo, _cred, patient != null, patient?.Id, null,
                                    null, patient?.Id);

                                var fallback = await _repo.Database.FindWithQueryAsync<OrgUserPractice>(
                                    $"select * from {nameof(OrgUserPractice)} where PracticeId = ? and OrgUserId = ? and Id != ?",
                                    _selectedUser.OrgUserPractice.PracticeId, _selectedUser.OrgUser.Id,
                                    _selectedUser.OrgUserPractice.Id);


                                if (fallback == null)
                                {
                                    await _repo.InsertOrUpdate(new OrgUserPractice()
                                    {
                                        PracticeId = _selectedUser.OrgUserPractice.PracticeId,
                                        OrgUserId = _selectedUser.OrgUser.Id,
                                        Default = true,
                                        DateCreated = DateTime.Now,
                                        DateUpdated = DateTime.Now,
                                    }, false, false);
                                }
                            }
                        }

                        // X-ray notes are copied into Summary. The wound is found by
                        // WoundcareWoundId and must exist with a PatientId, because
                        // PatientId.Value is read from it.
                        if (CurrentItem is WoundcareXray w)
                        {
                            if (w.Notes != null)
                            {
                                w.Summary = w.Notes;
                            }

                            var wound = await _repo.Database.FindAsync<WoundcareWound>(w.WoundcareWoundId);
                            // Each track record gets a fresh Guid and the current user and
                            // practice. It stores the wound number and location as JSON in
                            // OtherInfo, and TrackElement tags the kind of record.
                            var track = new PatientTrackRecord()
                            {
                                Id = Guid.NewGuid(),
                                DateCreated = DateTime.Now,
                                OrgUserId = _selectedUser.OrgUser.Id,
                                PatientId = wound.PatientId.Value,
                                PracticeId = _selectedUser.OrgUserPractice.PracticeId,
                                TrackElement = "XRay",
                                TrackElementId = w.Id,
                                OtherInfo = JsonConvert.SerializeObject(new
                                {
                                    WoundNumber = wound.WoundNumber,
                                    w.WoundcareLocationId
                                })
                            };
  
                            await _repo.InsertOrUpdate(track, true, false);

                            // The X-ray is written a second time so the Summary set above is
                            // stored.
                            await _repo.InsertOrUpdate(w, true, false);
                        }
                        // Assessments get one track record tagged Assessment and no second write
                        // of the item.
                        if (CurrentItem is WoundcareWoundAssessment wc)
                        {
                                var wound = await _repo.Database.FindAsync<WoundcareWound>(wc.WoundcareWoundId);
                                var track = new PatientTrackRecord()
                                {
                                    Id = Guid.NewGuid(),
                                    DateCreated = DateTime.Now,
                                    OrgUserId = _selectedUser.OrgUser.Id,
                                    PatientId = wound.PatientId.Value,
                                    PracticeId = _selectedUser.OrgUserPractice.PracticeId,
                                    TrackElement = "Assessment",
                                    TrackElementId = wc.Id,
                                    OtherInfo = JsonConvert.SerializeObject(new
                                    {
                                        WoundNumber = wound.WoundNumber,
                                        wc.WoundcareLocationId
                                    })
                                };
                                await _repo.InsertOrUpdate(track, true, false);
                        }

                        // Progress records always get a track record tagged Progress. A second
                        // one, tagged discharge-notes or followup-call, is added only when
                        // AppContext exactly matches DischargeNotes or FollowUpCall.
                        if (CurrentItem is WoundcareProgres wp)
                        {
                            if (wp.Notes != null)
                            {
                                wp.Summary = wp.Notes;
                            }
                            var wound = await _repo.Database.FindAsync<WoundcareWound>(wp.WoundcareWoundId);
                            var track = new PatientTrackRecord()
                            {
                                Id = Guid.NewGuid(),
                                DateCreated = DateTime.Now,
                                OrgUserId = _selectedUser.OrgUser.Id,
                                PatientId = wound.PatientId.Value,
                                PracticeId = _selectedUser.OrgUserPractice.PracticeId,
                                TrackElement = "Progress",
                                TrackElementId = wp.Id,
                                OtherInfo = JsonConvert.SerializeObject(new
                                {
                                    WoundNumber = wound.WoundNumber,
                                    wp.WoundcareLocationId
                                })
                            };
                            await _repo.InsertOrUpdate(track, true, false);

                            if (wp.AppContext == "DischargeNotes")
                            {
                                track = new PatientTrackRecord()
                                {
                                    Id = Guid.NewGuid(),
                                    DateCreated = DateTime.Now,
                                    OrgUserId = _selectedUser.OrgUser.Id,
                                    PatientId = wound.PatientId.Value,
                                    PracticeId = _selectedUser.OrgUserPractice.PracticeId,
                                    TrackElement = "discharge-notes",
                                    TrackElementId = wp.Id,
                                    OtherInfo = JsonConvert.SerializeObject(new
                                    {
                                        WoundNumber = wound.WoundNumber,
                                        wp.WoundcareLocationId
                                    })
                                };
                                await _repo.InsertOrUpdate(track, true, false);
                            }
                            else if (wp.AppContext == "FollowUpCall")
                            {
                                track = new PatientTrackRecord()
                                {
                                    Id = Guid.NewGuid(),
                                    DateCreated = DateTime.Now,
                                    OrgUserId = _selectedUser.OrgUser.Id,
                                    PatientId = wound.PatientId.Value,
                                    PracticeId = _selectedUser.OrgUserPractice.PracticeId,
                                    TrackElement = "followup-call",
                                    TrackElementId = wp.Id,
                                    OtherInfo = JsonConvert.SerializeObject(new
                                    {
                                        WoundNumber = wound.WoundNumber,
                                        wp.WoundcareLocationId
                                    })
                                };
                                await _repo.InsertOrUpdate(track, true, false);
                            }
                        }

                        // A consultation is created only when the selected user has none and
                        // IsDoctor is true or null. The selected appointment is used first;
                        // otherwise the selected wound supplies the patient and practice. Each new
                        // consultation is queued as a Consultation SyncAction and kept on
                        // _selectedUser, so later saves in the session reuse it.
                        if (_selectedUser.Consultation == null)
                        {
                            // Lookup and insert failures here are swallowed, so a consultation
                            // problem does not block the rest of the save.
                            try
                            {
                                var appointment = await _repo.Database.FindAsync<CYVOVAN.Core.Models.Mobile.Appointment>(o =>
                                    o.Id == _selectedUser.SelectedAppointmentId);
                                var wound = await _repo.Database.FindAsync<WoundcareWound>(o =>
                                    o.Id == _selectedUser.WoundcareWoundId);

                                if (appointment != null && _selectedUser.IsDoctor != false)
                                {
                                    var consult = new Consultation()
                                    {
                                        Id = Guid.NewGuid(),
                                        Datestamp = DateTime.Now,
                                        UiContext = _selectedUser.CurrentUiContext?.ToString(),
                                        Notified = false,
                                        PatientId = appointment.PatientId,
                                        PracticeId = appointment.PracticeId,
                                        ConsultationType = _selectedUser.ConsultationType,
                                        AppointmentId = appointment.Id,
                                        Opened = false,
                                        WoundcareWoundId = appointment.WoundcareWoundId,
                                        OrgUserId = _selectedUser.OrgUser.Id,
                                    };
                                    await _repo.InsertOrUpdate(consult, true, false);
                                    await _repo.Insert(new SyncAction(typeof(Consultation))
                                    {
                                        AffectedId = consult.Id,
                                        FromBroker = false
                                    }, true, false);
                                    _selectedUser.Consultation = consult;
                                }
                                else if (wound != null && _selectedUser.IsDoctor != false)
                                {
                                    var consult = new Consultation()
                                    {
                                        Id = Guid.NewGuid(),
                                        Datestamp = DateTime.Now,
                                        UiContext = _selectedUser.CurrentUiContext?.ToString(),
                                        Notified = false,
                                        PatientId = wound.PatientId.Value,
                                        PracticeId = wound.PracticeId,
                                        ConsultationType = _selectedUser.ConsultationType,
                                        AppointmentId = null,
                                        Opened = false,
                                        WoundcareWoundId = wound.Id,
                                        OrgUserId = _selectedUser.OrgUser.Id,
                                    };
                                    await _repo.InsertOrUpdate(consult, true, false);
                                    await _repo.Insert(new SyncAction(typeof(Consultation))
                                    {
                                        AffectedId = consult.Id,
                                        FromBroker = false
                                    }, true, false);
                                    _selectedUser.Consultation = consult;
                                }
                            }
                            catch (Exception e)
                            {
                            }
                        }


                        // ituFlag and ituPatient carry the patient updated from a cover record
                        // into the EcItuRecord step further down.
                        bool ituFlag = false;
                        Patient ituPatient = null;

                        #region auto create downstreams

                        // Cover records with a patient number containing SP- are rejected.
                        // Otherwise the record is written and its input fields are copied onto the
                        // linked Patient.
                        if (CurrentItem is EcDocCoverRecord)
                        {
                            var filter = CurrentItem as EcDocCoverRecord;
                            if (filter.InputPatientNumber != null &&
                                filter.InputPatientNumber.Contains("SP-"))
                            {
                                throw new Exception(
                                    "This has to be the patient's ID number. If they don't have one please select alternative.");
                            }

                            await _repo.InsertOrUpdate(CurrentItem, true, false);

                            // The patient is found by InputPatientId. If there is none, this
                            // branch changes nothing more, and no EcItuRecord is made.
                            var ctest = await _repo.Database.FindAsync<Patient>(filter.InputPatientId);
                            if (ctest != null)
                            {
                                ctest.FirstName = filter.InputFirstName;
                                ctest.SecondName = filter.InputLastName;
                                ctest.PreferredName = null;
                                ctest.Address1 = filter.InputAddress1;
                                ctest.SecondName = filter.InputLastName;
                                
                                // Only the exact text TRUE gives true; lower-case true, FALSE or
                                // null all give false.
                                ctest.RequestAdditionalCopy =
                                    filter.InputRequestAdditionalCopy == "TRUE" ? true : false;
                                ctest.BillPatient = filter.InputBillPatient == "TRUE" ? true : false;
                                // Each marker sequence in InputReceiveDocAndBilling is replaced by
                                // a pipe, longest first so the shorter MM does not break the
                                // longer ones. The text is then split on pipes: Android takes the
                                // second piece and other platforms the first, parsed as an int. A
                                // missing or non-numeric piece throws, which ends the save with an
                                // alert.
                                if (Device.RuntimePlatform == Device.Android)
                                {
                                    ctest.ReceiveDocumentationAndBillsBy = int.Parse(
                                        filter.InputReceiveDocAndBilling.Replace("MM6MM", "|")
                                            .Replace("MMMM", "|")
                                            .Replace("MM", "|").Split('|')[1]);
                                }
                                else
                                {
                                    ctest.ReceiveDocumentationAndBillsBy = int.Parse(
                                        filter.InputReceiveDocAndBilling.Replace("MM6MM", "|")
                                            .Replace("MMMM", "|")
                                            .Replace("MM", "|").Split('|')[0]);
                                }

                                ctest.Title = filter.InputTitleId;
                                ctest.Gender = filter.InputSex;
                                // Escaped line breaks are converted first, then Windows line
                                // endings become the platform's NewLine; null input stays null.
                                ctest.RequestAdditionalCopyTo =
                                    Repository.Helpers.Helpers.ConvertEscapeToLineBreaks(filter
                                            .InputPatientReceivesCopy)
                                        ?.Replace("\r\n", Environment.NewLine);

                                // The patient is written, then flagged so the EcItuRecord step
                                // mirrors its new values.
                                await _repo.InsertOrUpdate(ctest, true, false);
                                ituFlag = true;
                                ituPatient = ctest;
                            }
                        }
                        else if (CurrentItem is EcDtbRecord)
                        {
                            // Dtb records are written first, and their inputs are then copied onto
                            // the ApPatientmodality found by InputComponentId. Most fields change
                            // only when the matching input is not null.
                            await _repo.InsertOrUpdate(CurrentItem, true, false);

                            var filter = CurrentItem as EcDtbRecord;
                            var test = await _repo.Database.FindAsync<ApPatientmodality>(filter.InputComponentId);
                            if (test != null)
                            {
                                if (filter.InputDateReadingTaken != null)
                                    test.ReadingDate = filter.InputDateReadingTaken;
                                if (filter.InputDatePerformed != null)
                                    test.PerformedDate = filter.InputDatePerformed;

                                if (filter.InputReasonForDecusionId != null)
                                    test.ReasoncodeId = filter.InputReasonForDecusionId.Value;
                                // Line feeds are stripped from the address before it is stored.
                                if (filter.InputPatientAddress1 != null)
                                    test.Address1 = filter.InputPatientAddress1?.Replace("\n", "");

                                test.RequestAdditionalCopy =
                                    filter.InputRequestAdditionalCopy == "TRUE" ? true : false;
                                // Billing addressee parsing differs by platform. Android needs mm
                                // in the lower-cased text and takes the piece after mm6mm; other
                                // platforms need 4mm and take the piece before it. Without the
                                // marker, BillingAddresseeId keeps its stored value.
                                if (Device.RuntimePlatform == Device.Android)
                                {
                                    if (filter.InputReceiveDocAndBilling
                                        .ToLower().Contains("mm"))
                                    {
                                        test.BillingAddresseeId = int.Parse(
                                            filter.InputReceiveDocAndBilling.ToLower()
                                                .Split("mm6mm")[1]);
                                    }
                                }
                                else
                                {
                                    if (filter.InputReceiveDocAndBilling
                                        .ToLower().Contains("4mm"))
                                    {
                                        test.BillingAddresseeId = int.Parse(
                                            filter.InputReceiveDocAndBilling.ToLower()
                                                .Split("4mm")[0]);
                                    }
                                }

                                // Windows line endings in the copy recipient text are normalised
                                // to the platform's NewLine.
                                test.RequestAdditionalCopyTo =
                                    filter.InputPatientReceivesCopy?.Replace("\r\n", Environment.NewLine);
                                // BillPatient, like RequestAdditionalCopy and IS_FAILEDCHECK, is
                                // true only for the exact text TRUE.
                                test.BillPatient = filter.InputBillPatient == "TRUE" ? true : false;

                                if (filter.InputBloodPressureRight != null)
                                    test.BloodPressureRight = filter.InputBloodPressureRight;
                                if (filter.InputBloodPressureLeft != null)
                                    test.BloodPressureLeft = filter.InputBloodPressureLeft;
                                if (filter.InputGlucoseReadingn != null)
                                    test.GlucoseReading = filter.InputGlucoseReadingn.ToString();


                                // A zero encounter answer sets both Zei and IS_ZEROENCOUNTER to
                                // the same value.
                                if (filter.InputZeroEncounter.HasValue)
                                {
                                    test.Zei = filter.InputZeroEncounter.Value;
                                    test.IS_ZEROENCOUNTER = filter.InputZeroEncounter.Value;
                                }

                                if (filter.InputDateToRepresent != null)
                                    test.DateToRepresent = filter.InputDateToRepresent;
                                test.IS_FAILEDCHECK = filter.InputCheckFailedEAP == "TRUE" ? true : false;

                                // Stress test grade and result are filled only while the stored
                                // value is still null, so an existing value is kept.
                                if (filter.InputStressTestGrade.HasValue && test.StresstestGrade == null)
                                    test.StresstestGrade = filter.InputStressTestGrade;

                                if (filter.InputStressTestResult != null && test.StresstestResult == null)
                                    test.StresstestResult = filter.InputStressTestResult;

                                //interventions
                                test.Followupevents = null;
                                // Referral text is added only when InputReferred is exactly TRUE
                                // and the text is non-empty. A carriage return separates parts
                                // once the field already holds text.
                                if (filter.InputReferred == "TRUE" && filter.InputInterventionsReferral != null &&
                                    filter.InputInterventionsReferral.Length > 0)
                                {
                                    test.Followupevents += (string.IsNullOrWhiteSpace(test.Followupevents)
                                        ? ""
                                        : "\r") + filter.InputInterventionsReferral;
                                }

                                if (filter.InputInterventionsAlarm != null &&
                                    filter.InputInterventionsAlarm.Length > 0)
                                    test.Followupevents +=
                                        string.IsNullOrWhiteSpace(test.Followupevents) ? "" : "\r";
                                test.Followupevents += filter.InputInterventionsAlarm;

                                // Records for the TB, diabetes, hypertension HIV and other
                                // modalities are marked ClosedInvoice.
                                if ((test.ModalityId == (int) ModalityTypes.TB ||
                                     test.ModalityId == (int) ModalityTypes.Diabetes ||
                                     test.ModalityId == (int) ModalityTypes.HypertensionHIV ||
                                     test.ModalityId == (int) ModalityTypes.Other)
                                )
                                {
                                    test.ClosedInvoice = true;
                                }

                                // A failed write of the modality record is ignored, so the save
                                // still goes on.
                                try
                                {
                                    await _repo.InsertOrUpdate(test, true, false);
                                }
                                catch (Exception e)
                                {
                                }
                            }
                        }


                        #region project specific woundcare

                        // Applies only to the project whose id equals the CalculationHelper
                        // constant. Wound and progress fields that do not fit the chosen type or
                        // answer are cleared on CurrentItem.
                        if (_selectedUser.ProjectId == CYVOVAN.Core.Shared.CalculationHelper.TelvatecProjectId)
                        {
                            if (CurrentItem is WoundcareWound)
                            {
                                var filter = (CurrentItem as WoundcareWound);
                                // Abscess wounds switch off the vascular, pulse, slough, slip,
                                // pressure and staff fields and clear the location. Types other
                                // than abscess, burns and surgical wound null the foot care fields
                                // and set Nephrectomy false. Burns and surgical wounds keep both
                                // groups.
                                if (filter.WoundcareWoundTypeId == (int) WoundcareWoundTypes.Abscess)
                                {
                                    filter.VascularDisorder = false;
                                    filter.WoundLocation = null;
                                    filter.PeripheralPulse = false;
                                    filter.PresenceOfSlough = false;
                                    filter.Slip = false;
                                    filter.TrappedUnderPressureCooker = false;
                                    filter.Staff = false;
                                }
                                else if (filter.WoundcareWoundTypeId != (int) WoundcareWoundTypes.Abscess
                                         && filter.WoundcareWoundTypeId != (int) WoundcareWoundTypes.Burns
                                         && filter.WoundcareWoundTypeId != (int) WoundcareWoundTypes.SurgicalWound)
                                {
                                    filter.Cellulitis = null;
                                    filter.Cement = null;
                                    filter.FootCare = null;
                                    filter.FootReduction = null;
                                    filter.FootStatus = null;
                                    filter.FootUcler = null;
                                    filter.Glucometer = null;
                                    filter.LRDr = null;
                                    filter.LRPPU = null;
                                    filter.LRSSE = null;
                                    filter.Lowerlimb = null;
                                    filter.OffloadingTools = null;
                                    filter.ShoeInsole = null;
                                    filter.Nephrectomy = false;
                                }
                            }

                            if (CurrentItem is WoundcareProgres)
                            {
                                var filter = (CurrentItem as WoundcareProgres);

                                // A true PatientChangeInDressingAvailability clears
                                // PatientAvailable.
                                if (filter.PatientChangeInDressingAvailability == true)
                                {
                                    filter.PatientAvailable = null;
                                }

                                // Cemented and CementLeftBehind clear each other. When both start
                                // true, Cemented wins: CementLeftBehind is nulled first, so the
                                // second test finds it not true and leaves Cemented alone.
                                if (filter.Cemented == true)
                                {
                                    filter.CementLeftBehind = null;
                                }

                                if (filter.CementLeftBehind == true)
                                {
                                    filter.Cemented = null;
                                }
                            }
                        }

                        #endregion

                        // The EcItuRecord is found by the patient's Id as text. If it is missing,
                        // one is created with a new Guid, today's date and the current practice;
                        // either way it is refreshed from the patient.
                        if (ituFlag)
                        {
                            var ituPatientId = ituPatient.Id.ToString();
                            var itu = await _repo.Database.FindAsync<EcItuRecord>(o =>
                                o.InputPatientId == ituPatientId);

                            if (itu == null)
                            {
                                itu = new EcItuRecord()
                                {
                                    Id = Guid.NewGuid(),
                                    PracticeId = _selectedUser.OrgUserPractice.PracticeId,
                                    DateCreated = DateTime.Now,
                                    InputPatientId = ituPatientId,
                                    InputDate = DateTime.Now
                                };
                            }

                            // Name, address and number are copied from the patient on every cover
                            // save, so later edits to the patient carry into this record.
                            itu.InputFirstName = ituPatient.FirstName;
                            itu.InputLastName = ituPatient.SecondName;
                            itu.InputAddress1 = ituPatient.Address1;
                            itu.InputPatientNumber = ituPatient.PublicIdentifier;
                            // Any gender other than male becomes "Female".
                            itu.InputGender = ituPatient.Gender == PersonGenders.Male ? "Male" : "Female";
                            // The SA ID, passport and any other identification type map to "ID", "Passport"
                            // and "Other"; no type maps to an empty string.
                            itu.InputIdType = (ituPatient.IdentificationTypeId == IdentificationTypes.SAId
                                ? "ID"
                                : (ituPatient.IdentificationTypeId == IdentificationTypes.Passport
                                    ? "Passport"
                                    : (ituPatient.IdentificationTypeId != null ? "Other" : "")));
                            // After the lookup above used the cover record's patient,
                            // InputPatientId is set from the selected patient id, or null when no
                            // patient is selected.
                            itu.InputPatientId = _selectedUser.SelectedPatientId?.ToString();
                            // The title text comes from ReferenceLookup by the patient's Title
                            // reference id; with no match, it is null.
                            itu.InputTitle =
                                _selectedUser.ReferenceLookup.FirstOrDefault(c =>
                                        c.ReferenceId == ituPatient.Title)
                                    ?.Value;
                            itu.InputTitleId = ituPatient.Title;

                            await _repo.InsertOrUpdate(itu, false, false);
                        }

                        #endregion

                        // Tracking is switched back on here, after all downstream writes.
                        typeTrackingChange = true;
                        _repo.Track = true;


                        // Activity logs are stamped complete at the current time. Type 15 gets the
                        // weekly reason and types 16 and 17 the monthly one; other types keep
                        // their existing reason.
                        if (CurrentItem is Activitylog)
                        {
                            var x = (CurrentItem as Activitylog);
                            x.Datecomplete = DateTime.Now;
                            x.Complete = true;
                            if (x.ActivitylogTypeId == 15)
                            {
                                x.NotActiveReason = "Weekly activities submitted";
                            }
                            else if (x.ActivitylogTypeId == 16 || x.ActivitylogTypeId == 17)
                            {
                                x.NotActiveReason = "Monthly activities submitted";
                            }

                            _repo.InsertOrUpdate(x, true, false);
                        }

                        // Saving a MedicoPerson marks the current practice link as having a medico
                        // number; the link is written only when the flag was not already true.
                        if (CurrentItem is MedicoPerson)
                        {
                            if (_selectedUser.OrgUserPractice.HasMedicoNumber != true)
                            {
                                _selectedUser.OrgUserPractice.HasMedicoNumber = true;
                                await _repo.InsertOrUpdate(_selectedUser.OrgUserPractice, false, false);
                            }
                        }

                        // On Android, the form builder's events are detached on the main thread
                        // before HomeCommand runs and attached again after it.
                        if (Device.RuntimePlatform == Device.Android)
                            await Xamarin.Essentials.MainThread.InvokeOnMainThreadAsync(() =>
                                FormBuilder.DetachEventsForAndroid());

                        // Navigation away happens here, after the item and its related rows are
                        // written.
                        HomeCommand.Execute(null);

                        if (Device.RuntimePlatform == Device.Android)
                            await Xamarin.Essentials.MainThread.InvokeOnMainThreadAsync(() =>
                                FormBuilder.AttachEventsForAndroid());

                        // Counts checkbox label controls whose id is a ControlVisibility key, or
                        // is contained in a key at most two characters longer: id abc matches key
                        // abc_1, since 5 <= 3 + 2. Once the ignoreMissingVisibility property is
                        // stored as false, every checkbox label control counts.
                        var missingVisibility = FormBuilder.Controls.Where(
                            o =>
                                o.ControlType == TorretecControlType.CheckboxColorLabelValue &&
                                (ControlVisibility.ContainsKey(o.BindingControlId) ||
                                 ControlVisibility.Any(a =>
                                     a.Key.Contains(o.BindingControlId) &&
                                     a.Key.Length <= o.BindingControlId.Length + 2) ||
                                 (Xamarin.Forms.Application.Current.Properties.ContainsKey("ignoreMissingVisibility") &&
                                  (bool) Xamarin.Forms.Application.Current.Properties["ignoreMissingVisibility"] ==
                                  false)));

                        // More than 10 such controls, with a base URL containing hcfapi, throws
                        // missingVisibility, which the catch turns into a confirmation prompt. The
                        // item is already written by now, so this throw only skips the steps
                        // below.
                        if (missingVisibility.Count() > 10 && Repository.Helpers.Helpers.GetBaseUrl(_selectedUser.BaseUrl).ToLower()
                                .Contains("hcfapi"))
                        {
                            throw new Exception("missingVisibility");
                        }
                        
                        
                        // When the SaveTriggered key is present, it gets the current tick count;
                        // ControlValues_PropertyChanged ignores this key, so the write does not
                        // mark the form dirty.
                        if (ControlValues.ContainsKey(FixedControlIds.SaveTriggered))
                        {
                            ControlValues[FixedControlIds.SaveTriggered] = DateTime.Now.Ticks;
                        }

                        // Assessments run HomeCommand a second time, wrapped in the same Android
                        // detach and attach.
                        if (CurrentItem is WoundcareWoundAssessment)
                        {
                            if (Device.RuntimePlatform == Device.Android)
                                await Xamarin.Essentials.MainThread.InvokeOnMainThreadAsync(() =>
                                    FormBuilder.DetachEventsForAndroid());

                            if (Device.RuntimePlatform == Device.Android)
                                await Xamarin.Essentials.MainThread.InvokeOnMainThreadAsync(() =>
                                    FormBuilder.AttachEventsForAndroid());

                            HomeCommand.Execute(null);
                        }
                    }
                    catch (Exception e)
                    {
                        // Each failure first hides the save spinner so the save button is usable
                        // again.
                        if (FormBuilder?.SaveButtonLoader != null)
                            FormBuilder.SaveButtonLoader.IsVisible = false;
                        // missingVisibility prompts only when ignoreMissingVisibility is absent or
                        // true. Confirming stores false and runs the command again; with false
                        // stored, a later missingVisibility throw shows no prompt.
                        if (e.Message.Contains("missingVisibility"))
                        {
                            try
                            {
                                var alert = false;
                                if (Application.Current.Properties.ContainsKey("ignoreMissingVisibility"))
                                {
                                    alert = (bool) Application.Current.Properties["ignoreMissingVisibility"];
                                }
                                else
                                {
                                    alert = true;
                                }

                                if (alert)
                                {
                                    // The prompt lists the labels of the hidden checkbox controls,
                                    // matched by the same id and key rule as the count above.
                                    var hiddenLabels = string.Join(", ", FormBuilder.Controls.Where(
                                            o => o.ControlType == TorretecControlType.CheckboxColorLabelValue &&
                                                 (ControlVisibility.ContainsKey(o.BindingControlId) ||
                                                  ControlVisibility.Any(a =>
                                                      a.Key.Contains(o.BindingControlId) &&
                                                      a.Key.Length <= o.BindingControlId.Length + 2)))
                                        .Select(o => o.FormattedLabelWithAsterix));
                                    var resVis = await UserDialogs.Instance.ConfirmAsync(
                                        "Some fields that might require a response are still hidden in your browser, but might still require filling in " +
                                        $"<br><br>The list includes: {hiddenLabels}" +
                                        "<br><br>Do you wish to save (The items with that might require a value have been filled with *** to help with reconciliation)?");
                                    if (resVis == true)
                                    {
                                        Application.Current.Properties["ignoreMissingVisibility"] = false;
                                        AddNewItemCommand.Execute(null);
                                    }
                                }
                            }
                            catch (Exception exception)
                            {
                                UserDialogs.Instance.Alert(exception.Message);
                            }
                        }
                        else
                        {
                            var message = e.Message;

                            // This message, raised when database operations overlap, is replaced
                            // with a short retry hint.
                            if (e.Message.Contains(
                                "A second operation started on this context before a previous asynchronous operation completed"))
                            {
                                message = "Please try again.";
                            }

                            UserDialogs.Instance.Alert(message);
                            Debug.WriteLine(e.Message);
                        }
                    }
                }, a => IsButtonsEnabled == true));
            }
        }

        /// <summary>
        /// Queues a TBExcelAudit sync action for the patient at priority 3, allowed offline with
        /// unlimited retries, then starts background sync.
        /// </summary>
        private async Task CreateModalityPatientNdoh(Patient p2)
        {
            await _repo.Insert(new SyncAction()
            {
                CustomSyncType = "TBExcelAudit",
                AffectedId = p2.Id,
                FromBroker = false,
                ExtraData = "Patient",
                Priority = 3,
                AllowInfiniteRetries = true,
                AllowOffline = true,
            }, false, false);
            _repo.TriggerBackgroundSync();
        }

        /// <summary>
        /// Queues a TTExcelModality action at priority 2 ahead of the same TBExcelAudit action,
        /// then starts background sync once.
        /// </summary>
        private async Task CreateModalityPatientTT(Patient p2)
        {
            await _repo.Insert(new SyncAction()
            {
                CustomSyncType = "TTExcelModality",
                AffectedId = p2.Id,
                FromBroker = false,
                ExtraData = "Patient",
                Priority = 2,
                AllowInfiniteRetries = true,
                AllowOffline = true,
            }, false, false);
            await _repo.Insert(new SyncAction()
            {
                CustomSyncType = "TBExcelAudit",
                AffectedId = p2.Id,
                FromBroker = false,
                ExtraData = "Patient",
                Priority = 3,
                AllowInfiniteRetries = true,
                AllowOffline = true,
            }, false, false);
            _repo.TriggerBackgroundSync();
        }

        /// <summary>
        /// Moves a consultation's Datestamp forward to datestmp, never back. If the row is missing,
        /// the selected user's consultation is inserted and queued for sync first; one of the two
        /// must exist.
        /// </summary>
        private async Task UpdateConsultationDate(Guid id, DateTime datestmp)
        {
            var consultation =
                await _repo.Database.FindAsync<Consultation>(id);
            if (consultation == null && _selectedUser.Consultation != null)
            {
                await _repo.InsertOrUpdate(_selectedUser.Consultation, false, false);
                await _repo.Insert(new SyncAction(typeof(Consultation))
                {
                    AffectedId = _selectedUser.Consultation.Id,
                    FromBroker = false
                }, false, false);
                consultation = _selectedUser.Consultation;
            }

            // Example: a stored 10:00 with datestmp 11:00 is updated and written, while datestmp
            // 09:00 leaves it untouched.
            if (consultation.Datestamp < datestmp)
            {
                consultation.Datestamp = datestmp;
                await _repo.InsertOrUpdate(consultation, false, false);
            }
        }

        /// <summary>
        /// Cached in _cancelItem and always executable, unlike AddNewItemCommand.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return _cancelItem ?? (_cancelItem = new Command(async () =>
                {
                    bool showPopup = false;
                    if ((CurrentItem as IGuidPrimaryKey).Id == Guid.Empty)
                    {
                        showPopup = true;
                    }
                    else
                    {
                        if (await _repo.AnyNewChanges(CurrentItem as IGuidPrimaryKey, true))
                            showPopup = true;
                    }

                    // The prompt appears whenever DirtyControls holds a key.
                    if (!DidDataChange())
                    {
                        showPopup = false;
                    }
                    else
                    {
                        showPopup = true;
                    }


                    if (showPopup == true)
                    {
                        var success = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig()
                        {
                            Title = "Unsaved changes",
                            Message = "Are you sure you want to cancel? Any unsaved changes will be lost",
                            CancelText = "No", OkText = "Yes"
                        });
                        // Both the confirmed path and the no-prompt path run the menu page's
                        // HomeCommand, not the HomeCommand defined here.
                        if (success == true)
                        {
                            ((MainMasterPageModel) ((ShellMasterDetailContainer) _shell)._menuPage.BindingContext).HomeCommand.Execute(null);
                        }
                    }
                    else
                        ((MainMasterPageModel) ((ShellMasterDetailContainer) _shell)._menuPage.BindingContext).HomeCommand.Execute(null);
                }, () => { return true; }));
            }
        }

        /// <summary>
        /// Holds the ControlValues keys whose values differ from InitialControlValues, and a key
        /// can appear more than once. The setter raises PropertyChanged only when a different list
        /// instance is assigned.
        /// </summary>
        public List<string> DirtyControls
        {
            get => _dirtyControls;
            set
            {
                if (Equals(_dirtyControls, value))
                    return;
                _dirtyControls = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The setter raises PropertyChanged only when a different dictionary is assigned.
        /// </summary>
        public Dictionary<string, Func<object, Task<bool>>> ContextFunctions
        {
            get => _contextFunctions;
            set
            {
                if (Equals(_contextFunctions, value))
                    return;
                _contextFunctions = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Must run after ControlValues is filled. It snapshots the current values as the clean
        /// state, resets DirtyControls, and wires the change handlers that later fill
        /// DirtyControls.
        /// </summary>
        public void SetupControlValues()
        {
            InitialControlValues = new Dictionary<string, object>();
            DirtyControls = new List<string>();
            foreach (var k in ControlValues)
            {
                // Multi-instance lists are copied into a new collection, so adding or removing
                // entries in the live list does not alter the snapshot; other values are stored as
                // they are.
                if (k.Value != null && k.Value is ObservableCollection<MultiInstanceModel> list)
                    InitialControlValues.Add(k.Key,
                        new ObservableCollection<MultiInstanceModel>(list.ToList()));
                else
                    InitialControlValues.Add(k.Key, k.Value);
            }

            DirtyControls = new List<string>();
            // Removing the handler before adding it keeps a single subscription when this method
            // runs again.
            ControlValues.PropertyChanged -= ControlValues_PropertyChanged;
            // DirtyControls was just reset to empty, so IsButtonsEnabled starts false.
            IsButtonsEnabled = DidDataChange();
            ControlValues.PropertyChanged += ControlValues_PropertyChanged;


            //Use this for lookup labels, but also for discovering control values after a save is done
            ControlValues.PropertyChanged -= TriggerFormbuilderChanges;
            // These two writes happen while TriggerFormbuilderChanges is detached, so it does not
            // react to them, but ControlValues_PropertyChanged is attached and still sees them.
            // IsSpApp is 0 in the patient app and 1 otherwise.
            ControlValues[Repository.Constants.FixedControlIds.ProjectId] = App.SelectedProjectId;
            ControlValues[Repository.Constants.FixedControlIds.IsSpApp] = _selectedUser.IsPatientApp ? "0" : "1";
            ControlValues.PropertyChanged += TriggerFormbuilderChanges;
            // SetupControlActions does its work only on the first call; later calls return at its
            // guard.
            SetupControlActions();
        }

        /// <summary>
        /// True once at least one edit has been recorded since SetupControlValues.
        /// </summary>
        public bool DidDataChange()
        {
            return DirtyControls.Count > 0;
        }

        /// <summary>
        /// Marshals ChangeCanExecute to the UI thread for the two cached commands, so bound buttons
        /// re-read their CanExecute.
        /// </summary>
        private void RaiseButtonStateChanged()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ((Command) CancelCommand).ChangeCanExecute();
                ((Command) AddNewItemCommand).ChangeCanExecute();
            });
        }

        /// <summary>
        /// Set to true by the first SetupControlActions call, which then skips its work on every
        /// later call.
        /// </summary>
        public bool SetupControlActionsInit
        {
            get { return _setupControlActionsInit; }
            set
            {
                if (_setupControlActionsInit == value)
                    return;
                _setupControlActionsInit = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// For patient items, this installs Patient's shared control actions. It also adds a
        /// focus-lost handler to the identification number entry, but only when the type control
        /// exists and the number entry has a rendered view.
        /// </summary>
        private void SetupControlActions()
        {
            if (SetupControlActionsInit) return;
            SetupControlActionsInit = true;


            if (CurrentItem is Patient)
            {
                Patient.SetupControlActions(FormBuilder.ViewControls, FormBuilder.Controls, ControlValues, _repo,
                    ControlVisibility);

                var identificationTypeIdControl = TorretecControls.FirstOrDefault(o =>
                    o.PropertyName == $"{nameof(CurrentItem)}.{nameof(Patient.IdentificationTypeId)}");
                var identificationNoControl = TorretecControls.FirstOrDefault(o =>
                    o.PropertyName == $"{nameof(CurrentItem)}.{nameof(Patient.IdentificationNo)}");
                if (identificationTypeIdControl != null)
                {
                    if (FormBuilder.ViewControls.ContainsKey(identificationNoControl.BindingControlId))
                    {
                        var view = FormBuilder.ViewControls[identificationNoControl.BindingControlId];
                        if (view != null)
                        {
                            // A view that is not a DynamicEntry throws on the cast, and then no
                            // handler is attached.
                            try
                            {
                                var entry = ((DynamicEntry) view).txtEntryControl;
                                // On focus loss with no validation message, the duplicate patient
                                // check runs on a background task. It runs only while the
                                // patient's Id is not yet in the Patient table, so editing a
                                // stored patient does not match itself.
                                entry.txtEntryControl.Unfocused += (sender, e) =>
                                {
                                    //wait for other validations
                                    if (entry.ValidationMessage == null)
                                    {
                                        var c = CurrentItem;
                                        if (c is Patient p2)
                                        {
                                            Task.Factory.StartNew(async () =>
                                            {
                                                //only if we dont find the patient in the database
                                                if (await _repo.Database.Table<Patient>().Where(
                                                        o => o.Id == p2.Id).CountAsync() == 0)
                                                    await ValidatePatientNotExists(
                                                        (Guid?) ControlValues[identificationTypeIdControl.BindingControlId],
                                                        ControlValues[identificationNoControl.BindingControlId]
                                                            ?.ToString());
                                            });
                                        }
                                    }
                                };
                            }
                            catch (Exception e)
                            {
                            }
                        }
                    }
                }
            }
        }


        private bool IsValidEmail(string email)
        {
            try
            {
                if (email == null || string.IsNullOrEmpty(email)) return false;
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == email;
            }
            catch
            {
                return false;
            }
        }

        private List<TorretecControl> ValidateFields()
        {
            var invalidFields = new List<TorretecControl>();
            return invalidFields;
        }


        /// <summary>
        /// PropertyName arrives as Item[key]; dropping the last character and the Item[ prefix
        /// gives the key, so Item[abc] becomes abc.
        /// </summary>
        private void ControlValues_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var value = e.PropertyName.Substring(0, e.PropertyName.Length - 1).Replace("Item[", "");
            // Keys missing from either dictionary are not tracked; only the button state is
            // refreshed.
            if (ControlValues == null || InitialControlValues == null)
            {
                return;
            }
            else if (ControlValues.ContainsKey(value) == false ||
                     InitialControlValues.ContainsKey(value) == false)
            {
                Device.BeginInvokeOnMainThread(() => { IsButtonsEnabled = DidDataChange(); });

                return;
            }

            // SaveTriggered changes on each save and is skipped so it never counts as an edit.
            if (value == FixedControlIds.SaveTriggered)
                return;


            // Values are compared as text. A non-null value whose ToString differs from the
            // initial one is added, even if already listed. A matching or null value removes every
            // copy of the key, so a cleared field counts as unchanged.
            if (ControlValues[value] != null &&
                !ControlValues[value].ToString().Equals(InitialControlValues[value]?.ToString()) == true)
            {
                DirtyControls.Add(value);
            }
            else if (null !=
                     DirtyControls.FirstOrDefault(o => o == value)
            )
            {
                var filter = DirtyControls.Where(o => o == value).ToList();
                foreach (var a in filter)
                    DirtyControls.Remove(a);
            }

            // IsButtonsEnabled is set through the main-thread dispatcher after each tracked
            // change.
            Device.BeginInvokeOnMainThread(() => { IsButtonsEnabled = DidDataChange(); });
        }

        /// <summary>
        /// Collects FormBuilder validation errors plus missing required controls other than labels.
        /// When AllowSaveWithoutAllCompulsory is true, the missing required controls go only to
        /// MissingCompulsoryFields and do not block a save; otherwise they join the returned list.
        /// </summary>
        public async Task<List<TorretecControl>> GetMissingRequiredFields()
        {
            // Reset on each call so MissingCompulsoryFields reflects only this check.
            MissingCompulsoryFields = new List<TorretecControl>();
            var missingFields = new List<TorretecControl>();
            missingFields.AddRange(FormBuilder.GetValidationErrorFields(true));

            var compulsoryFields = FormBuilder.GetMissingRequiredFields(true)
                .Where(o => o.ControlType != TorretecControlType.Label);

            if (ProjectSpecificSettings.AllowSaveWithoutAllCompulsory == false)
            {
                missingFields.AddRange(compulsoryFields);
            }
            else
            {
                MissingCompulsoryFields = compulsoryFields.ToList();
            }


            if (CurrentItem is Patient)
                missingFields.AddRange(ValidateFields());
            return missingFields;
        }

        /// <summary>
        /// Explicit interface implementation that forwards the form builder context's CoreMethods
        /// to the base page model's own property.
        /// </summary>
        FreshMvvm.IPageModelCoreMethods Torretec.Common.FormBuilder.Interfaces.ITorretecFormBuilderContext.CoreMethods
        {
            get => base.CoreMethods;
            set => base.CoreMethods = value;
        }
    }
}
