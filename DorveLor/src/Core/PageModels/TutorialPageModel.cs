/*
 * Backs a tutorial carousel. Each Next command moves the bound position forward one page, and the
 * Done command asks the shell container to navigate to the Profile page.
 */
using CYVOVAN.Core.Models.Mobile;
using SkiaSharp;
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Torretec.Interfaces;
using FreshTinyIoC;

namespace DorveLor.Core.PageModels
{
    public class TutorialPageModel : FreshMvvm.FreshBasePageModel
    {
        private ICommand _nextCommand;
        private ICommand _doneCommand;

        /// <summary>
        /// Starts at zero, the first carousel page.
        /// </summary>
        private int _carouselPosition = 0;

        public TutorialPageModel()
        {
            
        }


        public override void Init(Object initData)
        {
            
        }



        public int CarouselPosition
        {
            get => _carouselPosition;
            set
            {
                if (_carouselPosition != value)
                {
                    _carouselPosition = value;
                    // Announces NextCommand as changed along with the position, so bindings on the
                    // command re-read it whenever the page changes.
                    RaisePropertyChanged("NextCommand");
                    RaisePropertyChanged();
                }
            }
        }



        public ICommand NextCommand
        {
            get
            {
                if (_nextCommand == null)
                {
                    // Built once on first read and then cached. Its can-execute check always
                    // returns true, so this model never disables Next.
                    _nextCommand = new Command(
                        () =>
                        {
                            CarouselPosition++;
                        },
                        () => true);
                }
                return _nextCommand;
            }
        }

        public ICommand DoneCommand
        {
            get
            {
                if (_doneCommand == null)
                    _doneCommand = new Command(
                        () =>
                        {
                            // The shell container is resolved from the IoC container on each run
                            // rather than stored, and it performs the navigation to the page keyed
                            // Profile.
                            FreshTinyIoCContainer.Current.Resolve<IShellMasterDetailContainer>().ExternalNavigateTo("Profile");
                        },
                        () => true);
                return _doneCommand;
            }
        }

    }
}
