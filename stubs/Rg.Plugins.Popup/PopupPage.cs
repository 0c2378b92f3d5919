// Stand-in for Rg.Plugins.Popup's PopupPage: a ContentPage shown over the app by PopupNavigation.
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        /// <summary>
        /// These properties are only stored here. Only CloseWhenBackgroundIsClicked changes
        /// behaviour, through OnBackgroundClicked, whereas the library uses them for padding,
        /// background input and animation.
        /// </summary>
        public static readonly BindableProperty IsAnimationEnabledProperty = BindableProperty.Create(nameof(IsAnimationEnabled), typeof(bool), typeof(PopupPage), true);
        public static readonly BindableProperty HasSystemPaddingProperty = BindableProperty.Create(nameof(HasSystemPadding), typeof(bool), typeof(PopupPage), true);
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty = BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);
        public static readonly BindableProperty BackgroundInputTransparentProperty = BindableProperty.Create(nameof(BackgroundInputTransparent), typeof(bool), typeof(PopupPage), false);
        public static readonly BindableProperty AnimationProperty = BindableProperty.Create(nameof(Animation), typeof(IPopupAnimation), typeof(PopupPage));

        public bool IsAnimationEnabled { get => (bool)GetValue(IsAnimationEnabledProperty); set => SetValue(IsAnimationEnabledProperty, value); }
        public bool HasSystemPadding { get => (bool)GetValue(HasSystemPaddingProperty); set => SetValue(HasSystemPaddingProperty, value); }
        public bool CloseWhenBackgroundIsClicked { get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty); set => SetValue(CloseWhenBackgroundIsClickedProperty, value); }
        public bool BackgroundInputTransparent { get => (bool)GetValue(BackgroundInputTransparentProperty); set => SetValue(BackgroundInputTransparentProperty, value); }
        public IPopupAnimation Animation { get => (IPopupAnimation)GetValue(AnimationProperty); set => SetValue(AnimationProperty, value); }

        // A tap on the area around the popup: closes it when OnBackgroundClicked says so.
        public async void SendBackgroundClick()
        {
            if (OnBackgroundClicked()) await PopupNavigation.Stack.RemovePageAsync(this, true);
        }

        protected virtual void OnAppearingAnimationBegin()
        {
        }

        protected virtual Task OnAppearingAnimationEndAsync()
        {
            return Task.CompletedTask;
        }

        protected virtual bool OnBackgroundClicked()
        {
            return CloseWhenBackgroundIsClicked;
        }

        protected override bool OnBackButtonPressed()
        {
            return false;
        }

        internal void SendAppearingAnimationBegin() => OnAppearingAnimationBegin();

        internal Task SendAppearingAnimationEndAsync() => OnAppearingAnimationEndAsync();
    }
}
