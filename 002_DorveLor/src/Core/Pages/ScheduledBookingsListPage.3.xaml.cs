using Telerik.Windows.Data;
using Torretec.Common.ViewModels;
using Repository.Entity.ApiModels.Filters;
using Repository.Entity.ApiModels.Orders;
using DorveLor.Core.ViewModels;
using Torretec.Interfaces;
using Torretec.Common.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Torretec.Common.Extensions;
using Repository.Entity.ApiModels.References;

using Xamarin.Essentials;



namespace DorveLor.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScheduledBookingsListPage : ContentPage
    {
    }



}
