/*
 * Base page model for form-style pages built on MFXPageModel. It holds bindable header, title,
 * progress and bottom-navigation state, plus the sync provider and selected user it resolves from
 * the container at construction. Its commands pass back and menu taps to the shell and pop to the
 * root page from the bottom icon. Init runs the base initialisation and then the CustomInit hook,
 * which by default goes through DefaultInit.
 */
using System;
using FreshMvvm;
using Xamarin.Forms;
using Torretec.Common.FormBuilder.PageModels;
using Torretec.Common.FormBuilder.PageModels.Base;
using System.Windows.Input;
using DorveLor.Core.Navigation.Containers;
using Torretec.Interfaces;
using Torretec.Common.Sync;
using System.Collections.ObjectModel;
using DorveLor.Providers.Interfaces;

namespace DorveLor.Core.PageModels
{
    public class BasePageModel : MFXPageModel
    {
        private string _title;

        /// <summary>
        /// Bindable progress value; a notification fires only when the number changes.
        /// </summary>
        int progress;
        public int Progress
        {
            get { return progress; }
            set
            {
                if (progress == value)
                    return;

                progress = value;
                RaisePropertyChanged("Progress");
            }
        }


        private ISyncDataProvider<SyncAction> syncDataProvider;
        public ISyncDataProvider<SyncAction> SyncDataProvider
        {
            get { return syncDataProvider; }
            set
            {
                if (object.Equals(SyncDataProvider, value))
                    return;

                syncDataProvider = value;
                RaisePropertyChanged("SyncDataProvider");
            }
        }


        private ISelectedUser selectedUser;
        public ISelectedUser SelectedUser
        {
            get { return selectedUser; }
            set
            {
                if (object.Equals(selectedUser, value))
                    return;

                selectedUser = value;
                RaisePropertyChanged("SelectedUser");
            }
        }

        /// <summary>
        /// Both services must be registered in the FreshTinyIoC container before construction,
        /// since they are resolved here.
        /// </summary>
        public BasePageModel()
        {
            SyncDataProvider =  FreshTinyIoC.FreshTinyIoCContainer.Current.Resolve<ISyncDataProvider<Torretec.Common.Sync.SyncAction>>();
            SelectedUser = FreshTinyIoC.FreshTinyIoCContainer.Current.Resolve<ISelectedUser>();
        }

        string header;
        public string Header
        {
            get { return header; }
            set
            {
                if (string.Equals(header, value, StringComparison.Ordinal))
                    return;

                header = value;
                RaisePropertyChanged("Header");
            }
        }

        /// <summary>
        /// Starts true, so pages show the step header unless they turn it off.
        /// </summary>
        bool useStepHeader = true;
        public bool UseStepHeader
        {
            get { return useStepHeader; }
            set
            {
                if (useStepHeader == value)
                    return;

                useStepHeader = value;
                RaisePropertyChanged("UseStepHeader");
            }
        }

        public virtual ICommand BackButtonTappedCommand
        {
            get
            {
                return new Command(() =>
                {
                    Shell.TriggerBackButtonPressed();
                });
            }
        }

        public virtual ICommand MenuTappedCommand
        {
            get
            {
                return new Command(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Shell.PresentMasterDetailContainer();
                    });
                });
            }
        }

        public virtual ICommand BottomIconTappedCommand
        {
            get
            {
                // Pops the whole navigation stack back to the root page, without animation, on the
                // UI thread.
                return new Command(() =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await CoreMethods.PopToRoot(false);
                    });
                });
            }
        }

        /// <summary>
        /// Hook for subclasses; an override that does not call DefaultInit also skips DefaultInit's
        /// call into the base Init.
        /// </summary>
        public virtual void CustomInit(object initData)
        {
            DefaultInit(initData);
        }

        public virtual void DefaultInit(object initData)
        {
            base.Init(initData);
        }

        /// <summary>
        /// The base initialisation always runs before CustomInit. With the default hooks, initData
        /// reaches the base Init a second time through DefaultInit.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);
            CustomInit(initData);
        }

        /// <summary>
        /// Items for the bottom navigation bar; the setter notifies only when the collection
        /// reference changes, and changes to its items rely on the collection's own events.
        /// </summary>
        ObservableCollection<ShellMasterDetailContainer.CustomNavigationItemModel> bottomBarNav;
        public ObservableCollection<ShellMasterDetailContainer.CustomNavigationItemModel> BottomBarNav
        {
            get { return bottomBarNav; }
            set
            {
                if (object.Equals(BottomBarNav, value))
                    return;

                bottomBarNav = value;
                RaisePropertyChanged("BottomBarNav");
            }
        }

        
        /// <summary>
        /// Uses ordinal comparison, so a value that differs only in case still counts as a change
        /// and raises a notification.
        /// </summary>
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                    return;
                _title = value;
                RaisePropertyChanged("Title");
            }
        }

    }
}
