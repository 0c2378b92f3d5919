using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Converters.TypeConverters;
using Rg.Plugins.Popup.Enums;
using Repository.Models;
using Xamarin.Forms.Xaml;
using ZXing;

namespace DorveLor.Core.Views.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanQRCodePopup
    {
    }
}
