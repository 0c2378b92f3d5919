/*
 * Sets up a tutorial screen. After the XAML loads, the constructor colours the carousel's page
 * indicators, blue for the selected page and silver for the rest, then fills the carousel with
 * four tutorial views.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PanCardView;
using PanCardView.Controls;
using System.Collections.ObjectModel;
using DorveLor.Core.Views.Tutorials;

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TutorialPage : ContentPage
    {
        public TutorialPage()
        {
            // Must run first, because it creates carouselViewIndicatorsControl and
            // carouselViewControl, which the lines below use.
            InitializeComponent();
            carouselViewIndicatorsControl.SelectedIndicatorStyle = new Style(typeof(Frame))
            {
                BasedOn = Styles.DefaultIndicatorItemStyles.DefaultSelectedIndicatorItemStyle,
                Setters = {
                    new Setter
                    {
                        Property = BackgroundColorProperty,
                        Value = Color.FromHex("#1f78b1")
                    }
                }
            };
            // Uses the same base style as the selected indicator, so the silver background is the
            // only thing set apart here.
            carouselViewIndicatorsControl.UnselectedIndicatorStyle = new Style(typeof(Frame))
            {
                BasedOn = Styles.DefaultIndicatorItemStyles.DefaultSelectedIndicatorItemStyle,
                Setters = {
                    new Setter
                    {
                        Property = BackgroundColorProperty,
                        Value = Color.Silver
                    }
                }
            };
            // The views appear in the carousel in the order listed here.
            carouselViewControl.ItemsSource = new ObservableCollection<View>()
            {
                new Tutorial1(), new Tutorial2(), new Tutorial3(), new Tutorial4(),
            };
        }
    }
}
