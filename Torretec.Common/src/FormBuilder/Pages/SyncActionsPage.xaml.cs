/*
 * Xamarin.Forms page with no logic of its own; its content is declared in XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Torretec.Common.FormBuilder.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SyncActionsPage : ContentPage
	{
		public SyncActionsPage ()
		{
			// Loads the XAML-declared controls; without this call the page shows nothing.
			InitializeComponent ();
		}
	}
}
