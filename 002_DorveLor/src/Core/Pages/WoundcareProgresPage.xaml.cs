using DorveLor.Core.Models;
using DorveLor.Core.Services;
using DorveLor.Core.ViewModels;
using FreshMvvm;
using Torretec.Common.Formbuiler.ViewModels;
using Telerik.XamarinForms.DataControls;
using Xamarin.Forms;
using Torretec.Common.Formbuiler.Classes;
using static Torretec.Common.Formbuiler.CustomControls.Material.MaterialDateTimePicker;

namespace DorveLor.Core.Pages
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WoundcareProgresPage : ContentPage
	{	
	
		/// <summary>
		/// All bindings resolve against the BindingContext; this page adds no logic of its own.
		/// </summary>
		public WoundcareProgresPage ()
		{		
			// Throws here if InverseNullOrEmptyConverter or ValidationErrorLabelStyle is missing
			// from reachable resources.
			InitializeComponent ();			
		}
	}
}
