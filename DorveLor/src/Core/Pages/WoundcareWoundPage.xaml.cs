/*
 * Code-behind for a Xamarin.Forms page built from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WoundcareWoundPage : ContentPage
	{
		public WoundcareWoundPage ()
		{
			// Loads the XAML-declared controls into this page.
			InitializeComponent ();
		}
	}
}
