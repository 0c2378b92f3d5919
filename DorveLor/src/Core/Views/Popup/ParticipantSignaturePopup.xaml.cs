/*
 * Captures a patient's signature on a signature pad, renders it to PNG bytes, writes those bytes
 * to the app folder through a file provider resolved from the container, and reports the resulting
 * photo item with the patient through OnSaveSignatureResult. The constructor sets the prompt text
 * and button visibility on the main thread according to canEdit. Saving, cancelling, tapping the
 * close image or the background, pressing back and running ClearCommand all end in CloseAllPopup,
 * which pops every popup on the stack rather than only this one. InitSignature wires the pad's
 * stroke and clear handlers and binds the pad to this page.
 */
using Torretec.Common.FormBuilder.Models;
using Torretec.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading;
using CYVOVAN.Core.Models.Mobile;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.IO;
using System.Threading.Tasks;
using SignaturePad.Forms;

namespace DorveLor.Core.Views.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParticipantSignaturePopup : PopupPage
    {
        private CYVOVAN.Core.Models.Mobile.VMPatient _patient;
        public bool CanEdit;

        /// <summary>
        /// Raised on every save, with a null Item1 when image capture or file saving failed, so
        /// subscribers must handle a missing item.
        /// </summary>
        public event EventHandler<Tuple<PhotoPageModelItem, VMPatient>> OnSaveSignatureResult;

        string currentText;
        private bool _loaded;
        private bool _loading;
        private bool _lazyEmpty;
        private bool _noResults;

        public ParticipantSignaturePopup(VMPatient patient, bool canEdit = true)
        {
            InitializeComponent();

            _patient = patient;
            CanEdit = canEdit;

            // The UI changes are queued onto the main thread; in the read-only case txtLabel keeps
            // its XAML text and only Cancel is shown.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (canEdit)
                {
                    txtLabel.Text = "Capture signature for " + _patient.FirstName + " " + _patient.LastName;
                    btnSave.IsVisible = true;
                    btnCancel.IsVisible = true;
                }
                else
                {
                    btnSave.IsVisible = false;
                    btnCancel.IsVisible = true;

                }
            });
        }
        /// <summary>
        /// Loaded, Loading, LazyEmpty and NoResults each raise PropertyChanged only when the value
        /// actually changes, so repeated equal assignments notify no bindings.
        /// </summary>
        public bool Loaded
        {
            get { return _loaded; }
            set
            {
                if (_loaded != value)
                {
                    _loaded = value;
                    OnPropertyChanged(nameof(Loaded));
                }
            }
        }

        public bool Loading
        {
            get { return _loading; }
            set
            {
                if (_loading != value)
                {
                    _loading = value;
                    OnPropertyChanged(nameof(Loading));
                }
            }
        }

        public bool LazyEmpty
        {
            get { return _lazyEmpty; }
            set
            {
                if (_lazyEmpty != value)
                {
                    _lazyEmpty = value;
                    OnPropertyChanged(nameof(LazyEmpty));
                }
            }
        }

        public bool NoResults
        {
            get { return _noResults; }
            set
            {
                if (_noResults != value)
                {
                    _noResults = value;
                    OnPropertyChanged(nameof(NoResults));
                }
            }
        }

        private void SignaturePad_Cleared(object sender, System.EventArgs e)
        {
            // Resetting the clear label here keeps it matching the layout and font size that
            // InitSignature applies.
            signaturePad.ClearLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            signaturePad.ClearLabel.FontSize = 16;
        }

        private async void SignaturePad_StrokeCompleted(object sender, System.EventArgs e)
        {
            signaturePad.ClearLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
        }

        /// <summary>
        /// Each call adds another subscription to the current pad's StrokeCompleted and Cleared
        /// events.
        /// </summary>
        public void InitSignature()
        {
            signaturePad.StrokeCompleted += SignaturePad_StrokeCompleted;
            signaturePad.Cleared += SignaturePad_Cleared;
            signaturePad.ClearLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            signaturePad.ClearLabel.FontSize = 16;
            // Bindings declared on the pad then resolve against this page's properties.
            signaturePad.BindingContext = this;
        }
        /// <summary>
        /// Returns the pad's drawing as PNG bytes, or null if reading the image fails.
        /// </summary>
        public async Task<byte[]> GetSignatureImageAsPng()
        {
            byte[] pngFormat;
            try
            {
                Stream s = await signaturePad.GetImageStreamAsync(SignatureImageFormat.Png);
                pngFormat = s.ToByteArray();
            }
            catch (System.ObjectDisposedException err)
            {
                try
                {
                    // When the pad was disposed, a new SignaturePadView is created and wired, and
                    // the image is read from it instead; a second failure also yields null.
                    signaturePad = new SignaturePadView();
                    InitSignature();
                    using (Stream s = await signaturePad.GetImageStreamAsync(SignatureImageFormat.Png))
                    {
                        pngFormat = s.ToByteArray();
                    }
                }
                catch
                {
                    return null;
                }
            } catch (System.Exception error)
            {
                return null;
            }
            
            return pngFormat;
        }

        protected override void OnAppearingAnimationBegin()
        {
            base.OnAppearingAnimationBegin();
            // A height request of -1 removes any fixed height so the frame sizes to its content.
            FrameContainer.HeightRequest = -1;

            if (!IsAnimationEnabled)
            {
                CloseImage.Rotation = 0;
                CloseImage.Scale = 1;
                CloseImage.Opacity = 1;
            }
            else
            {
                // The close image starts rotated 30 degrees, scaled to 0.3 and transparent, so
                // OnAppearingAnimationEndAsync can animate it to rotation 0, scale 1 and opacity
                // 1.
                CloseImage.Rotation = 30;
                CloseImage.Scale = 0.3;
                CloseImage.Opacity = 0;
            }
        }

        protected override async Task OnAppearingAnimationEndAsync()
        {
            if (!IsAnimationEnabled)
                return;

            var translateLength = (uint)400;

            // The three 250 ms animations run in parallel and are awaited together, so the fade,
            // spring scale and rotation finish as one.
            await Task.WhenAll(
                CloseImage.FadeTo(1, length: 250),
                CloseImage.ScaleTo(1, length: 250, easing: Easing.SpringOut),
                CloseImage.RotateTo(0, length: 250));
        }

        private void OnCloseButtonTapped(object sender, EventArgs e)
        {
            CloseAllPopup();
        }

        protected override bool OnBackgroundClicked()
        {
            CloseAllPopup();
            // Returning false leaves the closing to CloseAllPopup.
            return false;
        }

        /// <summary>
        /// As an async void method, callers continue without waiting for the popups to be removed.
        /// </summary>
        async void CloseAllPopup()
        {
            await Navigation.PopAllPopupAsync(true);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        protected override bool OnBackButtonPressed()
        {
            CloseAllPopup();

            // Returning true marks the back press as handled, so the page beneath is not also
            // navigated back.
            return true;
        }

        public Command ClearCommand
        {
            get
            {
                // A new Command is built on each get, and running it closes all popups rather than
                // clearing the pad.
                return new Command(async () => 
                {
                    CloseAllPopup();
                });
            }
        }

        private void Button_Cancel_Released(object sender, EventArgs e)
        {
            CloseAllPopup();
        }

        private async void Button_Save_Released(object sender, EventArgs e)
        {
            var bytes = await GetSignatureImageAsPng();
            PhotoPageModelItem signatureValue = null;
            // When capture failed, bytes is null, nothing is written and signatureValue stays
            // null.
            if (bytes != null)
            {
                using (MemoryStream stream = new MemoryStream(bytes))
                {
                    
                    try
                    {
                        var document = stream.ToArray();

                        IFileProvider fileProvider = FreshTinyIoC.FreshTinyIoCContainer.Current.Resolve<IFileProvider>();
                        signatureValue = new PhotoPageModelItem
                        {
                            Id = Guid.Empty,
                            Path = await fileProvider.SaveFileToAppFolder(document, $"{System.Guid.NewGuid()}.png"),
                            IsSelected = false,
                            Datestamp = DateTime.Now,
                        };
                        
                    }
                    catch (Exception error)
                    {
                        // Save errors are only logged to the console; signatureValue stays null
                        // and the result is still reported below.
                        Console.WriteLine("Error saving signature");
                        Console.WriteLine(error.ToString());

                    }

                }
            }

            // The result is raised before the popups are closed, in both the success and failure
            // cases.
            OnSaveSignatureResult(this, new Tuple<PhotoPageModelItem, VMPatient>(signatureValue, _patient));
            CloseAllPopup();
        }
    }
}
