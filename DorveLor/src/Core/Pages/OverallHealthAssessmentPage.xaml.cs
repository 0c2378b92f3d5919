using DorveLor.Core.Navigation.CustomPages;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Pages
{
    /// <summary>
    /// Represents the page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OverallHealthAssessmentPage : CustomWrappingPage
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="OverallHealthAssessmentPage"/> class.
        /// </summary>
        public OverallHealthAssessmentPage()
        {
            // Loads the XAML-compiled layout, including the NoData overlay; bindings resolve only
            // once a BindingContext supplying UserName, Audit and HealthRating is set.
            InitializeComponent();
        }
    }
}
