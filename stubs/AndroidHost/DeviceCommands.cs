// Joins the launcher's commands to the device stand-ins: the file a camera, gallery, file picker or scanner gives, the position, the network, a push, and a notification tap.
using System.Collections.Generic;
using System.Globalization;
using Android.App;
using Android.Content;
using Newtonsoft.Json;
using Plugin.FirebasePushNotification;

namespace AndroidHost
{
    public static class DeviceCommands
    {
        public static void Join(Host host)
        {
            if (Host.Devices.Count > 0) return;
            Host.Devices.Add(("photo", "<file>", w => Plugin.Media.CrossMedia.NextFile = w[0]));
            Host.Devices.Add(("file", "<file>", w => Plugin.FilePicker.CrossFilePicker.NextFile = w[0]));
            Host.Devices.Add(("barcode", "<image file>", w => ZXing.Net.Mobile.Forms.ZXingScannerView.CameraImagePath = w[0]));
            Host.Devices.Add(("position", "<latitude> <longitude>", w => Xamarin.Essentials.Geolocation.CurrentLocation =
                new Xamarin.Essentials.Location { Latitude = double.Parse(w[0], CultureInfo.InvariantCulture), Longitude = double.Parse(w[1], CultureInfo.InvariantCulture) }));
            Host.Devices.Add(("network", "off|on", w => Xamarin.Essentials.Connectivity.Offline = w[0] == "off"));
            Host.Devices.Add(("push", "<json object>", w => FirebasePushNotificationManager.NotificationReceived(JsonConvert.DeserializeObject<Dictionary<string, object>>(string.Join(" ", w)))));
            Host.Devices.Add(("intent", "<ext json>", w => ActivityThread.NewIntent(host.Activity, new Intent().PutExtra("ext", string.Join(" ", w)))));
        }
    }
}
