/*
 * Switches the shell's navigation menu and the shared selection state between patient,
 * consultation and wound contexts. Both methods write IDs into _selectedUser, set the page model's
 * selection flags and rebuild the shell's menu list through SetListSource. Only then do they await
 * LoadUser(false) and clear Loading, so the reload sees the new selection. _shell is cast to
 * ShellMasterDetailContainer on every use, so it must be that type.
 */
using FreshMvvm;
using CYVOVAN.Core.Models.Mobile;
using DorveLor.Core.Navigation.Containers;
using Torretec.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DorveLor.Core.PageModels
{
    public partial class MainMasterPageModel : FreshBasePageModel
    {
        /// <summary>
        /// Chooses between the selected-patient menu and the all-patients menu, then reloads the
        /// user.
        /// </summary>
        private async Task SelectPatientAsync(Guid? patientId, string selectedPageTitle)
        {
            // True only when patientId equals the signed-in user's id and a Patient row with that
            // id exists.
            var isKnownPatient = await _repo.Database.Table<Patient>().Where(o => o.Id == patientId && o.Id == _cred.UserId).CountAsync() > 0;
            // Any non-empty id other than the user's own takes this branch; the user's own id does
            // so only when isKnownPatient is true. For example, null, Guid.Empty, or the user's
            // own id with no Patient row falls to the else branch.
            if (patientId.HasValue && patientId != Guid.Empty && (isKnownPatient || patientId != _cred.UserId))
            {
                // FirstOrDefault gives null when no metadata identifier matches selectedPageTitle;
                // the fourth argument below is true when that title is null or empty.
                var selectedPage = ((ShellMasterDetailContainer)_shell).PageMetaData.FirstOrDefault(o => o.Identifier == selectedPageTitle);
                ((ShellMasterDetailContainer)_shell).SetListSource(NavigationItemTypes.SelectedPatient, true, selectedPage, string.IsNullOrEmpty(selectedPageTitle), false);
                _selectedUser.SelectedPatientId = patientId;
                IsNewPatient = false;
                IsPatientSelected = true;
                ShowProjects = false;
            }
            else
            {
                ((ShellMasterDetailContainer)_shell).SetListSource(NavigationItemTypes.AllPatients, true, null, true, false);
                IsNewPatient = true;
                // In a patient app the user's own id stays selected; any other case clears the
                // selection to Guid.Empty.
                if (_selectedUser.IsPatientApp && patientId == _cred.UserId)
                    _selectedUser.SelectedPatientId = patientId;
                else
                    _selectedUser.SelectedPatientId = Guid.Empty;
                IsPatientSelected = true;
                ShowProjects = false;
            }
            await LoadUser(false);
            Loading = false;
        }

        /// <summary>
        /// Item1 is the patient id, Item2 the consultation id and Item3 the wound id; a Guid.Empty
        /// wound id selects the no-wound branch.
        /// </summary>
        public async Task LoadMetaData(Tuple<Guid, Guid, Guid> dat)
        {
            var patientId = dat.Item1;
            var consultationId = dat.Item2;
            var woundId = dat.Item3;
            // Copied into a separate list first, so the loop removes items from PageMetaData
            // without enumerating that same collection.
            var patients = new List<ShellMasterDetailContainer.CustomNavigationItemModel>(((ShellMasterDetailContainer)_shell).PageMetaData.Where(o => o.IsInstance && o.NavTypes.Contains(NavigationItemTypes.Patient)).ToList());
            foreach (var p in patients)
            {
                ((ShellMasterDetailContainer)_shell).PageMetaData.Remove(p);
            }
            // The two branches differ only in IsNewPatient and whether the wound id is stored; the
            // menu setup is the same.
            if (woundId != Guid.Empty)
            {
                _selectedUser.SelectedPatientId = patientId;
                _selectedUser.ConsultationId = consultationId;
                _selectedUser.WoundcareWoundId = woundId;
                IsNewPatient = false;
                var patient = await _repo.Database.Table<Person>().Where(f => f.Id == patientId).FirstOrDefaultAsync();
                var consultation = await _repo.Database.Table<Consultation>().Where(o => o.Id == consultationId).FirstOrDefaultAsync();
                IsPatientSelected = false;
                IsConsultationSelected = false;
                IsProgressSelected = true;
                ShowProjects = false;
                // Menu entries are found by exact PageHeader text; a missing entry is skipped by
                // the null check.
                var menuProgress = ((ShellMasterDetailContainer)_shell).PageMetaData.FirstOrDefault(s => s.PageHeader == "Progress");
                if (menuProgress != null)
                {
                    menuProgress.IsHidden = true;
                }
                var menuWound = ((ShellMasterDetailContainer)_shell).PageMetaData.FirstOrDefault(s => s.PageHeader == "Wound");
                if (menuWound != null)
                {
                    menuWound.IsHidden = false;
                }
                ((ShellMasterDetailContainer)_shell).SetListSource(NavigationItemTypes.Wound, true, null, true, false);
            }
            else
            {
                IsNewPatient = true;
                _selectedUser.SelectedPatientId = patientId;
                _selectedUser.ConsultationId = consultationId;
                // No wound is stored as null here, not as Guid.Empty.
                _selectedUser.WoundcareWoundId = null;
                IsPatientSelected = false;
                ShowProjects = false;
                IsConsultationSelected = false;
                IsProgressSelected = true;
                var menuProgress = ((ShellMasterDetailContainer)_shell).PageMetaData.FirstOrDefault(s => s.PageHeader == "Progress");
                if (menuProgress != null)
                {
                    menuProgress.IsHidden = true;
                }
                var menuWound = ((ShellMasterDetailContainer)_shell).PageMetaData.FirstOrDefault(s => s.PageHeader == "Wound");
                if (menuWound != null)
                {
                    menuWound.IsHidden = false;
                }
                ((ShellMasterDetailContainer)_shell).SetListSource(NavigationItemTypes.Wound, true, null, true, false);
            }
            // Runs after either branch has set the ids and flags, so the reload uses the new
            // selection.
            await LoadUser(false);
            Loading = false;
        }
    }
}
