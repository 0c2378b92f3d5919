/*
 * Restores the signed-in user's context at start-up and supplies code-built templates for list
 * cells and the bottom button bar. SetupBackgroundTasks loads the user row for the stored
 * credentials and copies its ids into App statics. Headers, identity setup and project settings
 * are configured from those ids, then display names, theme colours, the message broker and a
 * background sync follow.
 */
#region Using Directives

using DLToolkit.Forms.Controls;
using FFImageLoading;
using FFImageLoading.Config;
using FreshMvvm;
using CYVOVAN.Core.Models.Mobile;
using DorveLor.Bootstrap;
using DorveLor.Bootstrap.Constants;
using DorveLor.Core.Controls;
using DorveLor.Core.Providers;
using DorveLor.Core.Providers.Interfaces;
using DorveLor.Providers.Interfaces;
using Torretec.Common;
using Torretec.Common.PushNotifications;
using Torretec.Common.Sync;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Repository.Models.ViewModels;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Telerik.XamarinForms.Common.Data;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using DorveLor.Core.Controls.Models.Custom;

#endregion

namespace DorveLor
{
    public partial class App : Xamarin.Forms.Application
    {
        public static bool UseWSO2 { get; set; } = false;

        /// <summary>
        /// Returns (credentials exist, initial sync complete). Without credentials both are false
        /// and none of the setup below runs.
        /// </summary>
        async Task<Tuple<bool, bool>> SetupBackgroundTasks()
        {
            var credsExist = await _creds.DoCredentialsExist();
            var sync = false;
            if (credsExist)
            {   
                // Finds the stored row whose Id matches the credential's UserId.
                var user = await _repoProvider.Database.Table<Repository.Models.DBUser>().FirstOrDefaultAsync(z => z.Id == _creds.UserId);
                // Set first, because the header and settings steps below read the project and
                // organisation ids.
                App.AppId = user.AppId;
                App.SelectedOrganisationId = user.OrganisationId;
                App.SelectedProjectId = user.ProjectId;

                // Both ids are sent as strings in a newly assigned header dictionary.
                _comms.CustomHeaders = new Dictionary<string, string>() { { "project", App.SelectedProjectId.ToString() }, { "organisation-context", App.SelectedOrganisationId.ToString() } };
                await new SetupIdentityConfiguration().Run(false);
                await Repository.Models.ViewModels.ProjectSpecificSettings.LoadSettings(_repoProvider, App.SelectedProjectId);
                // Runs the connectivity handler once for the current state, using a null sender
                // since no event raised it.
                Current_ConnectivityChanged(null, new ConnectivityChangedEventArgs(Connectivity.NetworkAccess, Connectivity.ConnectionProfiles));

                App.PatientDisplayName = await _selectedUser.GetPatientDisplayName(false);
                App.PatientDisplayNameMultiple = await _selectedUser.GetPatientDisplayName(true);

                // Posted to the main thread without waiting, so later steps may run before the
                // colours change.
                Device.BeginInvokeOnMainThread(() => App.SetThemeColors());

                // The device id loses its dashes before being passed, and the call runs on a
                // thread-pool task that is awaited.
                await Task.Factory.StartNew(() => MessageBrokerImplementation.Start(_creds.UserId.ToString(), _creds.DeviceId.Replace("-", ""),
                    Constants.Config.AppName, Constants.Config.ProjectId, true, Constants.Config.FirebaseServerKey, UseWSO2));

                // Checked before the background sync starts, so the result describes the state
                // before this run.
                sync = await IsInitialSyncComplete(_repoProvider);
                _repoProvider.TriggerBackgroundSync();
            }
            return new Tuple<bool, bool>(credsExist, sync);
        }
      

        /// <summary>
        /// Empty until assigned, so callers can enumerate it without a null check.
        /// </summary>
        public static List<PermissionWithRights> UserPermissionWithRights { get; set; } = new List<PermissionWithRights>();

        /// <summary>
        /// Each cell is 60 units high, padded 10 units left and right, and binds its label to the
        /// item's Name.
        /// </summary>
        private static DataTemplate CreateNameCellTemplate()
        {
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                label.SetBinding(Label.TextProperty, "Name");

                return new ViewCell
                {
                    Height = 60,
                    View = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Padding = new Thickness(10, 0, 10, 0),
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Children = { label }
                    }
                };
            });
        }

        /// <summary>
        /// Stacks the page content over a bottom-aligned button bar with no spacing between them.
        /// </summary>
        private static ControlTemplate CreateBottomBarTemplate()
        {
            return new ControlTemplate(() =>
            {
                var presenter = new ContentPresenter
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                var buttonBar = new BindableButtonBar
                {
                    VerticalOptions = LayoutOptions.End
                };
                // TemplateBinding takes the items from the templated parent's BottomBarNav
                // property.
                buttonBar.SetBinding(BindableButtonBar.ItemsSourceProperty, new TemplateBinding("BottomBarNav"));
                buttonBar.SetValue(BindableButtonBar.ItemTemplateProperty, new DataTemplate(CreateBottomBarItemView));

                return new StackLayout
                {
                    StyleId = "TestName",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0,
                    Children = { presenter, buttonBar }
                };
            });
        }
    }
}
