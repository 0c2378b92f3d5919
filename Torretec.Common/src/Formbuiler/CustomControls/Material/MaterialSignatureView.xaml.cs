/*
 * Shows a signature field whose bindable PhotoPageModelItem drives three things: a "Signed on"
 * caption, the image source, and whether the image is visible. With no image path, the buttons are
 * centred alone. With a path, the image is centred and the buttons move to the end. The edit
 * command pushes a MaterialSignaturePopup, which receives this view, onto the popup navigation
 * stack.
 */
using System;
using System.Windows.Input;
using Torretec.Common.Formbuiler.Controls;
using Torretec.Common.FormBuilder.Models;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Torretec.Common.Formbuiler.CustomControls.Material
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaterialSignatureView
    {
        public MaterialSignatureView()
        {
            InitializeComponent();
        }

        #region SignatureValue
        public static BindableProperty SignatureValueProperty = BindableProperty.Create(
            "SignatureValue",
            typeof(PhotoPageModelItem),
            typeof(MaterialSignatureView),
            default(PhotoPageModelItem),
            BindingMode.OneWay,
            propertyChanged: (bindable, oldVal, newVal) =>
            {

                // Runs after the new value is already stored, so SignatureValue read below equals
                // newVal.
                var self = (MaterialSignatureView)bindable;

                if (newVal == null)
                {
                    self.Datestamp = null;
                }
                else
                {
                    var item = newVal as PhotoPageModelItem;

                    if (item != null)
                    {
                        Console.WriteLine("Item " + JsonConvert.SerializeObject(item));
                        Console.WriteLine("oldVal " + JsonConvert.SerializeObject(oldVal));
                        Console.WriteLine("newVal " + JsonConvert.SerializeObject(newVal));
                        // Assigning the value it already holds is stopped by the setter's Equals
                        // check, so this does not re-enter the callback.
                        self.SignatureValue = item;
                        // Formats as day, abbreviated month, four-digit year and 24-hour time. A
                        // null Datestamp gives an empty caption rather than null.
                        self.Datestamp = item.Datestamp != null ? "Signed on " + item.Datestamp?.ToString("dd MMM yyyy HH:mm") : "";

                        // The image source is set on the main thread, while the caption and layout
                        // below are set on the calling thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            self.signatureImage.Source = item.Path;
                        });
                    }
                    else
                    {
                        self.Datestamp = null;
                    }
                }


                // A null value or an empty Path hides the image and centres the buttons, even if a
                // caption was set above.
                if (self.SignatureValue != null && !string.IsNullOrEmpty(self.SignatureValue.Path))
                {
                    self.signatureImage.IsVisible = true;
                    self.signatureImage.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    self.buttonGrid.HorizontalOptions = LayoutOptions.End;
                }
                else
                {
                    self.signatureImage.IsVisible = false;
                    self.buttonGrid.HorizontalOptions = LayoutOptions.CenterAndExpand;
                }

            });
        #endregion 
        public PhotoPageModelItem SignatureValue
        {
            get { return (PhotoPageModelItem)GetValue(SignatureValueProperty); }
            set
            {
                // Skips SetValue and the extra PropertyChanged when the value is equal, which also
                // ends the callback's self-assignment.
                if (Equals(SignatureValue, value))
                {
                    return;
                }
                SetValue(SignatureValueProperty, value);
                OnPropertyChanged();
            }
        }

        public ICommand EditCommand
        {
            get
            {
                // Each read of the property builds a new Command instance.
                return new Command(() =>
                {
                    var popup = new MaterialSignaturePopup(this);
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.PushPopupAsync(popup);
                    });
                });
            }
        }

        private string datestamp = default;
        public string Datestamp
        {
            get => datestamp;
            set
            {
                // The ordinal comparison means only an actual text change raises PropertyChanged.
                if (String.Equals(datestamp, value, StringComparison.Ordinal))
                {
                    return;
                }

                datestamp = value;
                OnPropertyChanged();
            }
        }
    }
}
