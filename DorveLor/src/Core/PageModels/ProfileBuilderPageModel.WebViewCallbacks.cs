/*
 * Handles callbacks from the profile builder's hybrid web view. Refresh reloads the view on the
 * main thread and gives the profile loader GoHome and CloseFile as handlers, so page actions can
 * navigate home or open a stored document. RefreshWebView loads nothing itself and only marks a
 * reload as pending.
 */
using CYVOVAN.Core.Models.Mobile;
using DorveLor.Core.Navigation.Containers;
using DorveLorRepo.StaticHelperLogic;
using Telerik.XamarinForms.DataControls.ListView.Commands;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Repository;
using Repository.Interfaces;
using Repository.Models;
using System;
using Acr.UserDialogs;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;



namespace DorveLor.Core.PageModels
{
    public partial class ProfileBuilderPageModel : FreshMvvm.FreshBasePageModel, ITorretecFormBuilderContext, IBuilderPageModel
    {
        async Task<bool> GoHome(object o)
        {
            HidePopups();
            ((MainMasterPageModel)((ShellMasterDetailContainer)_shell)._menuPage.BindingContext).HomeCommand.Execute(null);

            return true;
        }
        async Task<bool> CloseFile(object cabinetId)
        {
            HidePopups();
            // An argument that is not a Guid skips the lookup, and true is still returned.
            if (cabinetId is Guid docId)
            {
                // Two lookups: the cabinet entry by id, then the document it references. That
                // document's file path is opened with the platform's default handler.
                var result = await _repo.Database.Table<DigitalCabinet>().Where(o => o.Id == docId).FirstOrDefaultAsync();
                if (result != null)
                {
                    var doc = await _repo.Database.Table<DigitalCabinetDocument>().Where(o => o.Id == result.DigitalCabinetDocumentId).FirstOrDefaultAsync();
                    if (doc != null)
                    {
                        await Xamarin.Essentials.Launcher.OpenAsync(new Xamarin.Essentials.OpenFileRequest
                        {
                            File = new Xamarin.Essentials.ReadOnlyFile(doc.FilePath)
                        });
                    }
                    else
                    {
                        UserDialogs.Instance.Toast("Document not found");
                    }
                }
                else
                {
                    UserDialogs.Instance.Toast("Document not found");
                }
            }

            return true;

        }
        async void Refresh(string s, Guid patientId)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                HybridWebViewHelper.LoadInto(new Tuple<ProfileBuilderSetup, Guid?>(_setup, patientId), _repo, this, p => _profilebuilderactions.LoadProfile(p, GoHome, CloseFile), null, jobj =>
                {
                });



            });
        }
        async void RefreshWebView(string s, Guid patientId)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The flag is set on the main thread.
                ReloadPending = true;
            });
        }

    }
}
