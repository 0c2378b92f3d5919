using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using AndroidHost;
using SkiaSharp;
using Xunit;

namespace DorveLor.Tests
{
    // Home and the side menu: the practitioner's tiles, the menu's pages, the back button and the QR code scan.
    public class HomeTests : AppTest
    {
        public HomeTests(AppFixture app) : base(app) { }

        // The practitioner's Patient Search tile opens the patient list (the other tiles' jobs have tests of their own).
        [Fact]
        public async Task PatientSearchTileOpensThePatientList()
        {
            await AtHome();
            await Do("tap \"Patient Search\"");
            await Shows("Patients");
            await Finds("Find Patients", i => i.Type != null);
        }

        // Each side menu item opens its page, and back from there returns Home; back from a consultation's page
        // goes to the patient's home, and from there Home.
        [Fact]
        public async Task SideMenuOpensItsPagesAndBackReturnsHome()
        {
            foreach (var (item, title) in new[] { ("View all scheduled consultations", "Scheduled Consultations"), ("View all scheduled bookings", "Scheduled Bookings"),
                ("View list of Patients", "Patients"), ("View list of payment methods", "Payment Options"), ("App settings", "Settings") })
            {
                await AtHome();
                await Do($"tap \"{item}\"");
                await Shows(title);
                await Do("back");
                await Shows("Home");
            }
            await AtPatientHome("Sipho Dlamini");
            await Do("tap Consultation History");
            await Taps("05 Jan 2026");
            await Shows("Existing Consultation");
            await Do("back");
            await Shows("Patient Home");
            await Do("back");
            Assert.True(await Host.WaitFor(s => s.Find("View list of Patients", i => i.Tap != null) != null && s.Find("Patient Home", i => i.Tap != null) == null), (await Host.Capture()).Render());
        }

        // The QR code scan (Home tile): a known patient's id opens the patient; an unknown id and plain text are
        // refused with the app's messages.
        [Fact]
        public async Task ScannedQrCodeOpensAKnownPatientOnly()
        {
            await AtHome();
            await Scan("8d7e6f50-4a3b-4c2d-9e1f-0a1b2c3d4e03");
            await Taps("Patient Home");
            await Shows("Patient Home");
            await Do("tap Consultation History");
            await Finds("07 Jan 2026", i => i.Tap != null);

            await AtHome();
            await Scan(Guid.NewGuid().ToString());
            var unknown = await TestSetup.Dialog("Could not find Patient");
            Assert.Equal("Patient does not exist", unknown.Message);
            unknown.Answer("Ok");

            await AtHome();
            await Scan("not a patient");
            var invalid = await TestSetup.Dialog(null);
            Assert.Equal("Could not find valid QR Code", invalid.Message);
            invalid.Answer("Ok");
        }

        async Task Scan(string text)
        {
            await Do("barcode " + QrImage(text));
            await Do("tap \"Scan QR Code\"");
        }

        // A picture of the QR code, as the camera would see it.
        static string QrImage(string text)
        {
            var code = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.QR_CODE, Options = new ZXing.Common.EncodingOptions { Width = 300, Height = 300 } }.Write(text);
            using var bitmap = new SKBitmap(new SKImageInfo(code.Width, code.Height, SKColorType.Bgra8888, SKAlphaType.Premul));
            Marshal.Copy(code.Pixels, 0, bitmap.GetPixels(), code.Pixels.Length);
            var file = TestSetup.TempFile("qr.png");
            using (var png = bitmap.Encode(SKEncodedImageFormat.Png, 100)) File.WriteAllBytes(file, png.ToArray());
            return file;
        }
    }
}
