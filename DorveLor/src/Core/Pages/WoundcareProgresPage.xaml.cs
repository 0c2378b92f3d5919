/*
 * Code-behind for a compiled XAML page whose constructor only loads the markup.
 */
using DorveLor.Core.Models;
using FreshMvvm;
using Telerik.XamarinForms.DataControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Pages
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WoundcareProgresPage : ContentPage
	{	
	
		public WoundcareProgresPage ()
		{		
			// Without this call, the controls declared in XAML are never created.
			InitializeComponent ();			
		}
	}
}
