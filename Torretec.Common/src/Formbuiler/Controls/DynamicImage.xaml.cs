/*
 * Shows a form image field whose picture can be viewed full-size, replaced from camera or gallery,
 * or cleared. The constructor binds the image source and visibility against the form context and
 * wires a tap-to-enlarge popup. The edit button opens an options popup whose buttons run cached
 * commands; each command first closes all popups, then calls TakePicture or PickPicture. Those
 * methods show a spinner, await the media provider, and, on the main thread, record the file path
 * in the context's ControlValues and update the image.
 */
using FFImageLoading.Transformations;
using FreshTinyIoC;
using Torretec.Common.Formbuiler.Controls;
using Torretec.Common.FormBuilder.Controls;
using Torretec.Common.FormBuilder.Interfaces;
using Torretec.Common.FormBuilder.Models;
using Torretec.Interfaces;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Torretec.Common.Formbuiler.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicImage : ContentView
    {
        /// <summary>
        /// Form context, also used as BindingContext, so every binding path set in the constructor
        /// resolves against it.
        /// </summary>
        private ITorretecFormBuilderContext MainContext;
        private IMobileHelper _mobileHelper = FreshTinyIoCContainer.Current.Resolve<IMobileHelper>();

        public DynamicImage(TorretecControl control, ITorretecFormBuilderContext context)
        {
            InitializeComponent();

            // Must precede the SetBinding calls below so their paths, including the
            // ControlVisibility indexer, resolve on the context rather than on this view.
            BindingContext = MainContext = context;

            img.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, control.BindingProperty, BindingMode.TwoWay);
            // Visibility follows the context's ControlVisibility entry keyed by BindingControlId,
            // for example ControlVisibility[12] when the id is 12.
            this.SetBinding(IsVisibleProperty, $"ControlVisibility[{control.BindingControlId}]", BindingMode.TwoWay);

            btnEdit.Command = EditPhotoCommand;

            controlLabel.Text = control.Text;
            // Null IsRequired on the control counts as not required; the label flag and the
            // bindable property start out equal.
            IsRequired = controlLabel.ShowAsRequired = control.IsRequired ?? false;
            this.TorretecControl = control;

            var picturePopup_tap = new TapGestureRecognizer();
            // Only a CachedImage sender opens the popup, which gets an anonymous object exposing
            // the current source as ImageUrl for its own bindings.
            picturePopup_tap.Tapped += (sender, args) =>
            {
                if (sender is FFImageLoading.Forms.CachedImage image)
                {
                    PictureViewPopup picturePopup = new PictureViewPopup();
                    picturePopup.BindingContext = new { ImageUrl = image.Source };
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                    {
                        await PopupNavigation.Instance.PushAsync(picturePopup, true);
                    });
                }
            };
            img.GestureRecognizers.Add(picturePopup_tap);
        }

        private TorretecControl _torretecControl;

        public TorretecControl TorretecControl
        {
            get { return _torretecControl; }
            set
            {
                // Raises PropertyChanged only when the new control differs by object.Equals, so
                // assigning the same instance does nothing.
                if (object.Equals(_torretecControl, value)) { return; }
                _torretecControl = value;
                OnPropertyChanged();
            }
        }

        public static BindableProperty IsRequiredProperty =
       BindableProperty.Create(nameof(IsRequired), typeof(bool), typeof(DynamicEntry), false,
           propertyChanged: isrequiredChanged);

        private static void isrequiredChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        public bool IsRequired
        {
            get { return (bool)GetValue(IsRequiredProperty); }
            // Skips equal values, so the label and change notification are touched only on a real
            // change.
            set
            {
                if (IsRequired == value) { return; }
                SetValue(IsRequiredProperty, value);
                controlLabel.ShowAsRequired = IsRequired;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The getter builds a new Command on every read; the constructor reads it once and keeps
        /// that instance on btnEdit.
        /// </summary>
        public ICommand EditPhotoCommand => new Command(() =>
        {
            // Each option button reuses one of the lazily cached commands, so the popup's buttons
            // and any bindings share the same command objects.
            var visualItems = new List<View>();
            visualItems.Add(new Button()
            {
                Text = "Camera",
                Visual = VisualMarker.Material,
                Command = TakePictureCommand,
                BackgroundColor = Color.FromHex("#434343"),
                TextColor = Color.White
            });
            visualItems.Add(new Button()
            {
                Text = "Gallery",
                Visual = VisualMarker.Material,
                Command = PickPictureCommand,
                BackgroundColor = Color.FromHex("#434343"),
                TextColor = Color.White
            });
            visualItems.Add(new Button()
            {
                Text = "Clear image",
                Visual = VisualMarker.Material,
                Command = ClearDocumentCommand,
                BackgroundColor = Color.FromHex("#434343"),
                TextColor = Color.White
            });
            ListViewPopup listViewPopup = new ListViewPopup();
            listViewPopup.SetOptions("Image options available", visualItems);
            // The popup's BindingContext is this view, giving it access to this control's commands
            // and properties.
            listViewPopup.BindingContext = this;
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                await PopupNavigation.Instance.PushAsync(listViewPopup, true);
            });
        });

        public static BindableProperty ImageLoadingProperty =
BindableProperty.Create(nameof(ImageLoading), typeof(bool), typeof(DynamicImage), false);

        public bool ImageLoading
        {
            get { return (bool)GetValue(ImageLoadingProperty); }
            set
            {
                if (ImageLoading == value) { return; }
                SetValue(ImageLoadingProperty, value);
                OnPropertyChanged();
            }
        }

        private ICommand _pickPictureCommand;
        private ICommand _takePictureCommand;
        private ICommand _clearDocumentCommand;

        public ICommand PickPictureCommand
        {
            get
            {
                // Created on first read and cached; the can-execute delegate always returns true,
                // so the button is never disabled by the command.
                if (_pickPictureCommand == null)
                {
                    _pickPictureCommand = new Command(async () =>
                    {
                        // Closes the options popup, and any other open popup, before the picker
                        // appears, so the picker is not shown behind it.
                        await PopupNavigation.Instance.PopAllAsync(true);
                        await PickPicture();
                    }, () =>
                    {
                        return true;
                    });
                }

                return _pickPictureCommand;
            }
        }

        public ICommand TakePictureCommand
        {
            get
            {
                if (_takePictureCommand == null)
                {
                    _takePictureCommand = new Command(async () =>
                    {
                        // Same order as PickPictureCommand: all popups are dismissed before the
                        // camera is started.
                        await PopupNavigation.Instance.PopAllAsync(true);
                        await TakePicture();
                    }, () =>
                    {
                        return true;
                    });
                }

                return _takePictureCommand;
            }
        }

        public ICommand ClearDocumentCommand
        {
            get
            {
                if (_clearDocumentCommand == null)
                {
                    _clearDocumentCommand = new Command(async () =>
                    {
                        // Only the displayed source is cleared here; ControlValues is not written
                        // by this command.
                        img.Source = null;
                    }, () =>
                    {
                        return true;
                    });
                }

                return _clearDocumentCommand;
            }
        }

        /// <summary>
        /// Always returns true, whether a photo was taken or the provider returned null.
        /// </summary>
        private async Task<bool> TakePicture()
        {
            var mediaPicture = FreshTinyIoCContainer.Current.Resolve<IMediaProvider>();
            // The spinner is toggled through the main thread because this method continues after
            // an await that may resume off it.
            Device.BeginInvokeOnMainThread(() =>
            {
                actLoading.IsRunning = true;
                actLoading.IsVisible = true;
            });
            var pickerFile = await mediaPicture.TakePhoto();
            // A null result, such as a cancelled capture, leaves the stored value and the image
            // unchanged and only hides the spinner.
            if (pickerFile != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The raw file path is stored under the control id as a string, while the
                    // image gets the path after IMobileHelper maps it for display.
                    MainContext.ControlValues[TorretecControl.ControlId.ToString()] = pickerFile.Path;
                    img.Source = FreshTinyIoCContainer.Current.Resolve<IMobileHelper>().GetCorrectPathForFile(pickerFile.Path);
                    // Disposal happens inside the posted action, after the path has been read, so
                    // the file object stays usable until the update runs.
                    pickerFile.Dispose();
                    pickerFile = null;
                });
            }
            // Posted after the update action, so on the main thread's queue the spinner is hidden
            // after the new image is set.
            Device.BeginInvokeOnMainThread(() =>
            {
                actLoading.IsRunning = false;
                actLoading.IsVisible = false;
            });
            return true;
        }

        /// <summary>
        /// Same flow as TakePicture, but with the gallery picker; it also always returns true.
        /// </summary>
        private async Task<bool> PickPicture()
        {
            var mediaPicture = FreshTinyIoCContainer.Current.Resolve<IMediaProvider>();
            Device.BeginInvokeOnMainThread(() =>
            {
                actLoading.IsRunning = true;
                actLoading.IsVisible = true;
            });
            // Waits for the user to choose an image; null means nothing was picked, and the
            // following block is skipped.
            var pickerFile = await mediaPicture.PickPhoto();
            if (pickerFile != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    MainContext.ControlValues[TorretecControl.ControlId.ToString()] = pickerFile.Path;
                    img.Source = FreshTinyIoCContainer.Current.Resolve<IMobileHelper>().GetCorrectPathForFile(pickerFile.Path);
                    pickerFile.Dispose();
                    pickerFile = null;
                });
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                actLoading.IsRunning = false;
                actLoading.IsVisible = false;
            });

            return true;
        }
    }
}
