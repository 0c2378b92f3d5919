/*
 * A form control for a profile picture: the user takes or picks a photo, and the chosen file's
 * path is stored in the two-way bindable Path. The constructor resolves a media provider from the
 * IoC container and builds three commands. The action-sheet command shows a popup with Camera and
 * Gallery buttons wired to the other two commands, and each of those closes every popup before
 * running the take or pick routine. Those routines keep ProfileImageLoading true while the
 * provider works, then write Path and clear ValidationMessage when a file comes back.
 */
using System;
using System.Collections.Generic;
using FFImageLoading.Transformations;
using FreshTinyIoC;
using Torretec.Common.Formbuiler.Controls;
using Torretec.Common.FormBuilder.CustomControls.Material.Base;
using Torretec.Interfaces;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Torretec.Common.Formbuiler.CustomControls.Material
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaterialProfilePicture : BaseMaterialContentView
    {
        private IMediaProvider _photoProvider;
        /// <summary>
        /// Backs ProfileImageLoading; it is true only while a take or pick call is awaiting the
        /// media provider.
        /// </summary>
        private bool _profileImageLoading;
        private Command _showImageActionSheetCommand;
        private Command _takePictureProfileCommand;
        private Command _pickPictureProfileCommand;

        public bool ProfileImageLoading
        {
            get => _profileImageLoading;
            set
            {
                // An unchanged value returns early, so no change notification is raised for it.
                if (_profileImageLoading == value)
                    return;
                _profileImageLoading = value;
                OnPropertyChanged(nameof(ProfileImageLoading));
            }
        }
        public Command ShowImageActionSheetCommand
        {
            get => _showImageActionSheetCommand;
            set
            {
                if (Equals(_showImageActionSheetCommand, value))
                    return;
                _showImageActionSheetCommand = value;
                OnPropertyChanged(nameof(ShowImageActionSheetCommand));
            }
        }
        public Command TakePictureProfileCommand
        {
            get => _takePictureProfileCommand;
            set
            {
                if (Equals(_takePictureProfileCommand, value))
                    return;
                _takePictureProfileCommand = value;
                OnPropertyChanged(nameof(TakePictureProfileCommand));
            }
        }
        public Command PickPictureProfileCommand
        {
            get => _pickPictureProfileCommand;
            set
            {
                if (Equals(_pickPictureProfileCommand, value))
                    return;
                _pickPictureProfileCommand = value;
                OnPropertyChanged(nameof(PickPictureProfileCommand));
            }
        }
        /// <summary>
        /// TwoWay by default so a bound view model receives the picked path. Any change to the
        /// value clears ValidationMessage, so a new photo removes an earlier validation error.
        /// </summary>
        public static BindableProperty PathProperty = 
            BindableProperty.Create(nameof(Path),typeof(string),typeof(MaterialProfilePicture), default(string), BindingMode.TwoWay, propertyChanged: (a,e,o) => (a as MaterialProfilePicture).ValidationMessage = null);
        public string Path
        {
            get => (string) GetValue(PathProperty);
            set
            {
                // Ordinal comparison: assigning the same path string again neither sets the value
                // nor notifies.
                if (string.Equals(Path,value,StringComparison.Ordinal))
                    return;
                SetValue(PathProperty,value);
                OnPropertyChanged(nameof(Path));
            }
        }


        /// <summary>
        /// No default value is given, so EmptyPhoto is null until it is set or bound.
        /// </summary>
        public static BindableProperty EmptyPhotoProperty = 
            BindableProperty.Create(nameof(EmptyPhoto),typeof(string),typeof(MaterialProfilePicture));
        public string EmptyPhoto
        {
            get => (string) GetValue(EmptyPhotoProperty);
            set
            {
                if (string.Equals(EmptyPhoto,value,StringComparison.Ordinal))
                    return;
                SetValue(EmptyPhotoProperty,value);
                OnPropertyChanged(nameof(EmptyPhoto));
            }
        }
        public MaterialProfilePicture()
        {
            InitializeComponent();
            // Resolve runs in the constructor, so IMediaProvider must be registered in the
            // container before this control is created.
            _photoProvider = FreshTinyIoCContainer.Current.Resolve<IMediaProvider>();
            ShowImageActionSheetCommand = new Command(async () =>
            {
                // The buttons read TakePictureProfileCommand and PickPictureProfileCommand when
                // this command executes. By then the constructor has already assigned both, even
                // though they are created after this command.
                var options = new List<View>()
                {
                    new Button()
                    {
                        Text = "Camera",
                        Command = TakePictureProfileCommand,
                        StyleClass = new List<string>() {"Primary"}
                    },
                    new Button()
                    {
                        Text = "Gallery",
                        Command = PickPictureProfileCommand,
                        StyleClass = new List<string>() {"Primary"}
                    }
                };
                
                var popup = new ListViewPopup();
                popup.SetOptions("Picture options available", options);
                // Bindings inside the popup resolve against this control.
                popup.BindingContext = this;
                // The push is marshalled to the main thread because popup navigation touches the
                // UI.
                Device.BeginInvokeOnMainThread(async () => await PopupNavigation.Instance.PushAsync(popup));
            });
            TakePictureProfileCommand = new Command(async () =>
            {
                // Closing the options popup first keeps it from staying on screen while the camera
                // opens.
                await PopupNavigation.Instance.PopAllAsync();
                await TakePictureProfile();
            });
            PickPictureProfileCommand = new Command(async () =>
            {
                await PopupNavigation.Instance.PopAllAsync();
                await PickPictureProfile();
            });
        }
        private async System.Threading.Tasks.Task<bool> TakePictureProfile()
        {
            ProfileImageLoading = true;
            // A null result leaves Path and ValidationMessage unchanged.
            var file = await _photoProvider.TakePhoto();
            if (file != null)
            {
                // Cleared here as well, because the Path callback fires only when the path
                // actually differs.
                ValidationMessage = null;
                Path = file.Path;
                // Only the path string is kept; the file object is disposed once it has been read.
                file.Dispose();
            }
            ProfileImageLoading = false;
            // Always true, whether or not a photo was obtained.
            return true;
        }
        private async System.Threading.Tasks.Task<bool> PickPictureProfile()
        {
            ProfileImageLoading = true;
            // Same flow as TakePictureProfile, but the file comes from the gallery instead of the
            // camera.
            var file = await _photoProvider.PickPhoto();
            if (file != null)
            {
                ValidationMessage = null;
                Path = file.Path;
                file.Dispose();
            }
            ProfileImageLoading = false;
            return true;
        }
    }
}
