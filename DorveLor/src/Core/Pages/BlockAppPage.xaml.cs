/*
 * Code-behind that builds this page from its build-time compiled XAML layout.
 */
namespace DorveLor.Core.Pages
{
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BlockAppPage
    {
        public BlockAppPage() => this.InitializeComponent();
    }
}
