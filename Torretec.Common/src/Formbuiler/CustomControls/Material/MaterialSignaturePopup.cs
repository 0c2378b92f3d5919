/*
 * Lets the user sign on a pad inside a popup and hands the result to the MaterialSignatureView it
 * was opened for. Save turns a non-blank drawing into PNG bytes and writes them to the app folder
 * through the file provider. It then sets the view's SignatureValue to the saved path with the
 * current time. Cancel only closes the popup.
 */
using System;
using System.IO;
using FreshTinyIoC;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SignaturePad.Forms;
using Torretec.Common.FormBuilder.Models;
using Torretec.Interfaces;
using Xamarin.Forms;

namespace Torretec.Common.Formbuiler.CustomControls.Material
{
    /// <summary>
    /// Popup with a signature pad. Save stores the drawing as a PNG in the app folder and gives it
    /// to the signature view as its value.
    /// </summary>
    public class MaterialSignaturePopup : PopupPage
    {
        public MaterialSignaturePopup(MaterialSignatureView signatureView)
        {
            var pad = new SignaturePadView { HeightRequest = 200, BackgroundColor = Color.White };
            var save = new Button { Text = "Save" };
            var cancel = new Button { Text = "Cancel" };

            save.Clicked += async (s, e) =>
            {
                // A blank pad saves nothing and leaves SignatureValue as it was, but the popup
                // still closes.
                if (!pad.IsBlank)
                {
                    using (var image = await pad.GetImageStreamAsync(SignatureImageFormat.Png))
                    using (var bytes = new MemoryStream())
                    {
                        // The PNG stream is copied into memory to get the byte array the file
                        // provider takes. The GUID file name keeps signatures from overwriting
                        // each other.
                        image.CopyTo(bytes);
                        var fileProvider = FreshTinyIoCContainer.Current.Resolve<IFileProvider>();
                        signatureView.SignatureValue = new PhotoPageModelItem
                        {
                            Path = await fileProvider.SaveFileToAppFolder(bytes.ToArray(), $"{Guid.NewGuid()}.png"),
                            Datestamp = DateTime.Now
                        };
                    }
                }
                // PopAllAsync closes every open popup, not only this one.
                await PopupNavigation.Instance.PopAllAsync();
            };
            cancel.Clicked += async (s, e) => await PopupNavigation.Instance.PopAllAsync();

            Content = new Frame
            {
                Margin = 20, Padding = 10, BackgroundColor = Color.White, VerticalOptions = LayoutOptions.Center,
                Content = new StackLayout
                {
                    Children =
                    {
                        new Label { Text = signatureView.Label },
                        pad,
                        new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End, Children = { cancel, save } }
                    }
                }
            };
        }
    }
}
