/*
 * Base page that adds a bindable MasterLoading flag, which defaults to true and which derived
 * pages and XAML bindings can read or set.
 */
using Xamarin.Forms;

namespace DorveLor.Core.Pages
{
    public class BaseContentPage: ContentPage
    {
        public static readonly BindableProperty MasterLoadingProperty =
           BindableProperty.Create(nameof(MasterLoading), typeof(bool), typeof(BaseContentPage), true);

        public BaseContentPage():base()
        {

        }

        public bool MasterLoading
        {
            get { return (bool)GetValue(MasterLoadingProperty); }

            set
            {
                // Setting the current value returns early, so the explicit notification below
                // fires only on a real change.
                if (MasterLoading == value)
                    return;

                SetValue(MasterLoadingProperty, value);
                OnPropertyChanged(nameof(MasterLoading));
            }
        }
    }
}
