/*
 * Switches the user's selected project: it sets the app-wide project and organisation ids, saves
 * the choice on the stored user record and updates the shown project name. Replacing an earlier
 * non-empty project with a different one also reloads permissions, may move the patient record,
 * and restarts the app.
 */
using FreshMvvm;
using Torretec.Interfaces;
using Repository;
using Repository.Interfaces;
using Repository.Models;
using Repository.Models.ViewModels;
using DorveLor.Core.Helpers;
using CYVOVAN.Core.Models.Mobile;
using Newtonsoft.Json;
using Torretec.Common.FormBuilder.Models;
using Newtonsoft.Json.Serialization;
using SignaturePad.Forms;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System.Collections.ObjectModel;

namespace DorveLor.Core.PageModels
{
    public partial class MainMasterPageModel : FreshBasePageModel
    {
        public async Task EmitProjectChange(Guid value)
        {
            // Read before the project id is replaced so the later check sees the old project; a
            // null id counts as Guid.Empty.
            var previousVal = App.SelectedProjectId ?? Guid.Empty;
            ObservableCollection<ControlLookup> projects = Projects;
            // Takes the matching lookup's ValueForVisible as the organisation Guid, or Guid.Empty
            // when nothing matches.
            App.SelectedOrganisationId = new Guid?((projects.FirstOrDefault<ControlLookup>((ControlLookup o) => o.Id == value.ToString())?.ValueForVisible != null) ? new Guid(Projects.FirstOrDefault<ControlLookup>((ControlLookup o) => o.Id == value.ToString())?.ValueForVisible) : Guid.Empty);
            SelectedOrganisationId = (App.SelectedOrganisationId ?? Guid.Empty);
            App.SelectedProjectId = new Guid?(value);

            var person = await _repo.Database.Table<DBUser>().Where(o => o.Id == _cred.UserId).FirstOrDefaultAsync();
            person.ProjectId = value;

            var proj = await _repo.Database.Table<CYVOVAN.Core.Models.Mobile.App>().Where(o => o.Id == person.ProjectId).FirstOrDefaultAsync();
            person.OrganisationId = proj?.OrganisationId ?? Guid.Empty;

            // Replaces the lookup-based organisation with the stored project's own value.
            App.SelectedOrganisationId = person.OrganisationId;

            await _repo.InsertOrUpdate(person);
            
            SelectedProjectName = Projects.FirstOrDefault(o => o.Id.ToLower() == value.ToString().ToLower())?.DisplayText;

            // A first selection or a repeat of the same project skips the reload and restart.
            if (previousVal != Guid.Empty && value != previousVal)
            {
                await App.LoadOrgPermissions(_cred.UserId, _repo);

                //patient
                if (!App.UserPermissionWithRights.Any(z => z.Permission == PermissionList.ConsultationAdd))
                {
                    // Reached only when the reloaded permissions lack ConsultationAdd.
                    var client = await _repo.Database.Table<Patient>().Where(o => o.Id == _cred.UserId).FirstOrDefaultAsync();
                    if (client != null)
                    {
                        client.AppId = App.SelectedProjectId;
                        await _repo.InsertOrUpdate(client);
                    }
                }

                App.Restart(true);
            }
        }
    }
}
