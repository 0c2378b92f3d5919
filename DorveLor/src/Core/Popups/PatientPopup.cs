using System;
using CYVOVAN.Core.Models.Mobile;
using DorveLor.Core.PageModels;
using FreshMvvm;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace DorveLor.Core.Popups
{
    /// <summary>
    /// Shows the selected patient's details ("Details") or digital cabinet ("DigitalCabinet") over
    /// the current page, with a Close button.
    /// </summary>
    public class PatientPopup : PopupPage
    {
        public PatientPopup(string mode)
        {
            var page = mode == "DigitalCabinet"
                ? FreshPageModelResolver.ResolvePageModel<DigitalCabinetPageModel>()
                : FreshPageModelResolver.ResolvePageModel<ProfileBuilderPageModel>(new Tuple<ProfileBuilderSetup, Guid?>(
                    new ProfileBuilderSetup { PageTitle = "Personal Details", Type = typeof(Patient) }, null));

            // The page's content is shown here with the page's model; the page hears this popup's
            // appearing and disappearing so its model loads as it would on its own.
            var content = ((ContentPage)page).Content;
            ((ContentPage)page).Content = null;
            BindingContext = page.BindingContext;
            Appearing += (s, e) => ((IPageController)page).SendAppearing();
            Disappearing += (s, e) => ((IPageController)page).SendDisappearing();

            var close = new Button { Text = "Close" };
            close.Clicked += async (s, e) => await PopupNavigation.Instance.PopAllAsync();

            Content = new StackLayout
            {
                BackgroundColor = Color.White,
                Margin = new Thickness(20),
                Children = { close, content }
            };
        }
    }
}
