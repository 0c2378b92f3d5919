using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Torretec.Common.FormBuilder.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NotificationsPage : ContentPage
	{
		/// <summary>
		/// The diagnostics page of NotificationsViewModel: broker status, messages and push events, newest first.
		/// </summary>
		public NotificationsPage ()
		{
			InitializeComponent ();
		}
	}
}
