/*
 * Code-behind for a Xamarin.Forms content page whose layout comes from compiled XAML; the
 * constructor only loads that layout.
 */
using Telerik.XamarinForms.DataControls;

using ButtonCircle.FormsPlugin.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telerik.XamarinForms.DataControls.ListView;
using DorveLor.Core.PageModels;
using DorveLor.Core.Models;
using DorveLor.Core;
using DorveLor.Core.Helpers;

namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionnaireBuilderMultiplePage : ContentPage
	{
		public QuestionnaireBuilderMultiplePage ()
		{
			// Builds the XAML-declared controls, so named elements are null until this call
			// returns.
			InitializeComponent ();
		}
	}
}
