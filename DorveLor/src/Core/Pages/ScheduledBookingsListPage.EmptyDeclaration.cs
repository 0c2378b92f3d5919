using Telerik.Windows.Data;
using Torretec.Common.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using Xamarin.Essentials;



namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScheduledBookingsListPage : ContentPage
    {
    }



}
