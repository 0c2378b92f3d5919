/*
 * Switches the master-detail shell's navigation menu and the shared selected-user state when the
 * app moves to a patient's questionnaire list, a new or progress consultation, the consultation
 * batch list, or a previous consultation. Each handler takes a string and a payload, and most set
 * Loading and then do their work inside Task.Factory.StartNew. That work edits PageMetaData
 * entries by hiding, showing, removing or adding them, then resets _selectedUser fields and the
 * Is... flags. It then calls SetListSource and, in most handlers, LoadUser. When the shell is not
 * yet initialised, two handlers attach to OnShellInit so that their MessagingCenter message is
 * sent again once the shell is ready.
 */
using FreshMvvm;
using CYVOVAN.Core.Models.Mobile;
using DorveLor.Core.Navigation.Containers;
using DorveLor.Core.Providers;
using DorveLor.Providers.Interfaces;
using Torretec.Common;
using Torretec.Common.FormBuilder.Models;
using Torretec.Common.PushNotifications;
using Torretec.Interfaces;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.FirebasePushNotification;
using Plugin.LocalNotifications;
using Plugin.LocalNotifications.Abstractions;
using Plugin.Permissions.Abstractions;
using Repository;
using Repository.Models;
using Repository.Models.ViewModels;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DorveLor.Core.PageModels
{
    public partial class MainMasterPageModel : FreshBasePageModel
    {
        /// <summary>
        /// Puts the menu into questionnaire mode for one questionnaire group, dropping any
        /// consultation context, and marks the view read-only when a person is attached.
        /// </summary>
        void GotoPatientProjectQuesList(string s, SelectedConsultationModel dat)
        {
            this.Loading = true;

            // Before the shell is ready, the PatientSelectedMessage is queued on OnShellInit with
            // the same payload so that it is sent again once initialisation finishes.
            if (!((ShellMasterDetailContainer)_shell).ShellInit)
                ((ShellMasterDetailContainer)_shell).OnShellInit += (se, e) => { MessagingCenter.Instance.Send("PatientSelectedMessage", "SelectedNonLinked", dat); };

            System.Threading.Tasks.Task.Factory.StartNew(async () =>
            {
                var questionnaireCategoryIds = new List<Guid>();

                // When QuestionnaireGroupId is null the list stays empty, so the next step hides
                // every page that has a questionnaire category.
                if (dat.QuestionnaireGroupId is Guid)
                    questionnaireCategoryIds = new List<Guid> { (Guid)dat.QuestionnaireGroupId };

                // Only pages with a category are touched. With group G, a G page is shown, an H
                // page is hidden, and pages without a category keep their state.
                var toHide = ((ShellMasterDetailContainer)_shell).PageMetaData.ToList().Where(o => o.QuestionnaireCategoryId.HasValue && !questionnaireCategoryIds.Contains(o.QuestionnaireCategoryId.Value));
                foreach (var toHi in toHide.ToList())
                {
                    toHi.IsHidden = true;
                }

                var toShow = ((ShellMasterDetailContainer)_shell).PageMetaData.ToList().Where(o => o.QuestionnaireCategoryId.HasValue && questionnaireCategoryIds.Contains(o.QuestionnaireCategoryId.Value));
                foreach (var toSho in toShow.ToList())
                {
                    toSho.IsHidden = false;
                }

                // This checks whether any group header has more than one visible questionnaire
                // page. For example, two visible pages under header A send Toggle true.
                if (((ShellMasterDetailContainer)_shell).PageMetaData.Where(o => !o.IsHidden && o.QuestionnaireCategoryId.HasValue).GroupBy(o => o.GroupHeader, o => o).Any(o => o.Count() > 1))
                    MessagingCenter.Send("MasterPageGroupingToggle", "Toggle", true);

                // All instance pages are dropped. Removal loops over a ToList snapshot, so
                // PageMetaData is not changed while it is being enumerated.
                var toRemove = ((ShellMasterDetailContainer)_shell).PageMetaData.ToList().Where(o => o.IsInstance);
                foreach (var rem in toRemove.ToList())
                {
                    ((ShellMasterDetailContainer)_shell).PageMetaData.Remove(rem);
                }

                // Consultation, type and batch ids are cleared so that questionnaire mode carries
                // nothing over from an earlier consultation.
                IsNewPatient = true;
                _selectedUser.QuestionnaireGroupAnswerId = dat.QuestionnaireGroupAnswerId;
                _selectedUser.SelectedPatientId = dat.PersonId;
                _selectedUser.ConsultationId = null;
                _selectedUser.ConsultationTypeId = null;
                _selectedUser.ConsultationBatchId = null;
                IsPatientSelected = false;
                ShowProjects = false;
                IsConsultationSelected = false;

                ((ShellMasterDetailContainer)_shell).SetListSource(NavigationItemTypes.QuestionnaireCategory, true, null, true);

                this.Loading = false;
                // The view is read-only only for a non-null, non-empty PersonId.
                _selectedUser.ConsultationReadOnly = dat.PersonId != null && dat.PersonId != Guid.Empty;

                // LoadUser runs after Loading is cleared and all selection state is set.
                await LoadUser(false);
            });
        }
        /// <summary>
        /// Item1 is the patient, Item2 the previous consultation and Item3 the progress id. An
        /// empty progress id opens a new consultation in the profile builder.
        /// </summary>
        void GotoNewConsultation(string s, Tuple<Guid, Guid, Guid> dat)
        {
            this.Loading = true;
            MessagingCenter.Send("MasterPageGroupingToggle", "Toggle", false);

            System.Threading.Tasks.Task.Factory.StartNew(async () =>
            {
                Guid patientId = dat.Item1;
                Guid prevConsultationId = dat.Item2;
                Guid progressId = dat.Item3;

                // Only instance pages tagged Progress are dropped. Where runs over a ToList copy,
                // so removing from PageMetaData inside the loop is possible.
                var toRemove = ((ShellMasterDetailContainer)_shell).PageMetaData.ToList().Where(o => o.IsInstance && o.NavTypes.Contains(NavigationItemTypes.Progress));
                foreach (var rem in toRemove)
                    ((ShellMasterDetailContainer)_shell).PageMetaData.Remove(rem);

                // A non-empty progress id reopens an existing progress, together with its wound
                // pages.
                if (progressId != Guid.Empty)
                {
                    _selectedUser.SelectedPatientId = patientId;
                    _selectedUser.ConsultationId = prevConsultationId;
                    _selectedUser.WoundcareProgressId = progressId;
                    IsNewPatient = false;

                    IsPatientSelected = false;
                    IsConsultationSelected = false;
                    IsProgressSelected = true;
                    ShowProjects = false;

                    // Wound pages are added only when the user holds the WoundcareWoundProgress
                    // permission. Without it, the Progress header is still shown.
                    if (App.UserPermissionWithRights.Any(z => z.Permission == PermissionList.WoundcareWoundProgress))
                    {
                        // Progress rows are loaded first, and their wound ids then select the
                        // wounds, with children, in a second query.
                        var progresses = await _repo.Database.GetAllWithChildrenAsync<WoundcareWoundProgres>(o => o.WoundcareProgressId == (Guid?)progressId, true);
                        var woundIds = progresses.Select(o => o.WoundcareWoundId).ToList();
                        var wounds = await _repo.Database.GetAllWithChildrenAsync<WoundcareWound>(o => woundIds.Contains(o.Id), true);

                        // Each page identifier is the progress id, an underscore, the wound number
                        // and the location name. For example, wound 3 at a location named Heel
                        // gives "<id>_3. Heel", listed under the "3. Wounds" header.
                        foreach (var prog in progresses.OrderBy(o => o.WoundcareWound?.WoundNumber))
                        {
                            // If a progress points to a wound missing from the second query, wound
                            // is null and that progress is skipped.
                            var wound = wounds.FirstOrDefault(o => o.Id == prog.WoundcareWoundId);
                            if (wound == null) continue;
                            ((ShellMasterDetailContainer)_shell).AddPageWithMetaDataWithHeader<ProfileBuilderPageModel>($"{prog.Id}_{wound.WoundNumber}. {wound.WoundcareLocation?.Name}", wound.WoundcareType?.Name ?? "", "\uF7F7", "medication_blue.png", "3. Wounds", null,
                                new Tuple<ProfileBuilderSetup, Guid?>(new ProfileBuilderSetup { PageTitle = $"{wound.WoundNumber}. {wound.WoundcareLocation?.Name}", Type = typeof(WoundcareWoundProgres) }, prog.Id),
                                new[] { NavigationItemTypes.Progress });
                        }
                    }

                    // The Progress header is shown and the Wound header is hidden. Either one is
                    // skipped if no entry with that header exists.
                    var show = ((ShellMasterDetailContainer)_shell).PageMetaData.FirstOrDefault(c => c.PageHeader == "Progress");
                    if (show != null) show.IsHidden = false;
                    var hide = ((ShellMasterDetailContainer)_shell).PageMetaData.FirstOrDefault(c => c.PageHeader == "Wound");
                    if (hide != null) hide.IsHidden = true;

                    ((ShellMasterDetailContainer)_shell).SetListSource(NavigationItemTypes.Progress, true, null, true);
                    ((ShellMasterDetailContainer)_shell).SetIsPresented(true);
                }
                else
                {
                    // With no progress id, WoundcareProgressId is cleared and the profile builder
                    // list is shown. The menu is not opened, unlike in the branch above.
                    this.IsNewPatient = true;
                    _selectedUser.SelectedPatientId = patientId;
                    _selectedUser.ConsultationId = prevConsultationId;

                    _selectedUser.WoundcareProgressId = null;
                    this.IsPatientSelected = false;
                    this.ShowProjects = false;
                    this.IsConsultationSelected = false;
                    this.IsProgressSelected = true;

                    var show = ((ShellMasterDetailContainer)_shell).PageMetaData.FirstOrDefault(c => c.PageHeader == "Progress");
                    if (show != null) show.IsHidden = false;
                    var hide = ((ShellMasterDetailContainer)_shell).PageMetaData.FirstOrDefault(c => c.PageHeader == "Wound");
                    if (hide != null) hide.IsHidden = true;

                    ((ShellMasterDetailContainer)_shell).SetListSource(NavigationItemTypes.ProfileBuilder, true, null, true);
                }


                // Here Loading is cleared only after LoadUser completes.
                await LoadUser(false);
                this.Loading = false;
            });
        }

        /// <summary>
        /// Stores the batch type and selects the "Consultation Batches" menu entry.
        /// </summary>
        void GotoPatientConsultationList(string s, Guid batchTypeId)
        {
            System.Threading.Tasks.Task.Factory.StartNew(async () =>
            {
                this.Loading = true;
                MessagingCenter.Send("MasterPageGroupingToggle", "Toggle", false);

                ((ShellMasterDetailContainer)_shell).SetListSource(NavigationItemTypes.Progress, true, null, false, true);

                _selectedUser.ConsultationBatchTypeId = batchTypeId;

                ShowProjects = false;
                // Selection is queued to the main thread, so the Loading = false below can run
                // before the item is selected.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The first entry whose Identifier ends in "Consultation Batches" is chosen,
                    // and that may be null if no such entry exists.
                    var itm = ((ShellMasterDetailContainer)_shell).PageMetaData.ToList().Where(o => o.Identifier.EndsWith("Consultation Batches")).FirstOrDefault();
                    ((ShellMasterDetailContainer)_shell).SetSelectedNavItem(itm, true);
                });

                this.Loading = false;

            });
        }
        /// <summary>
        /// Clears Progress instance pages and selects the batch list. The batchId is used only in
        /// the message that is sent again after shell initialisation.
        /// </summary>
        void GotoConsultationBatch(string s, Guid batchId)
        {
            this.Loading = true;

            // The batch id reaches ViewBatchesMessage only through this OnShellInit handler, and
            // nothing is sent when the shell is already initialised.
            if (!((ShellMasterDetailContainer)_shell).ShellInit)
                ((ShellMasterDetailContainer)_shell).OnShellInit += (se, ee) => { MessagingCenter.Send("ViewBatchesMessage", "showbatches", batchId); };

            System.Threading.Tasks.Task.Factory.StartNew(async () =>
            {

                var toRemove = ((ShellMasterDetailContainer)_shell).PageMetaData.ToList().Where(o => o.IsInstance && o.NavTypes.Contains(NavigationItemTypes.Progress));
                foreach (var rem in toRemove.ToList())
                {
                    ((ShellMasterDetailContainer)_shell).PageMetaData.Remove(rem);
                }

                ShowProjects = false;

                Device.BeginInvokeOnMainThread(() =>
                {
                    var itm = ((ShellMasterDetailContainer)_shell).PageMetaData.ToList().Where(o => o.Identifier.EndsWith("Consultation Batches")).FirstOrDefault();
                    ((ShellMasterDetailContainer)_shell).SetSelectedNavItem(itm, true);

                });



                this.Loading = false;

            });
        }
        /// <summary>
        /// Reloads the user with true only when patientId matches the currently selected patient.
        /// Otherwise it does nothing.
        /// </summary>
        void PreviousConsultation(string s, Guid patientId)
        {
            System.Threading.Tasks.Task.Factory.StartNew(async () =>
            {
                if (_selectedUser.SelectedPatientId == patientId)
                    await LoadUser(true);
            });
        }
        /// <summary>
        /// True when the item's Identifier equals the shell's current page identifier.
        /// </summary>
        bool InstanceFilter(ShellMasterDetailContainer.CustomNavigationItemModel a) => a.Identifier == ((ShellMasterDetailContainer)_shell).CurrentPageIdentifier;
    }
}
