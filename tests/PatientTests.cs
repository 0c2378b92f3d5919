using System;
using System.Threading.Tasks;
using AndroidHost;
using Xunit;

namespace DorveLor.Tests
{
    // The patient jobs: the side menu's patient list, the online search, a patient's home and details.
    public class PatientTests : AppTest
    {
        public PatientTests(AppFixture app) : base(app) { }

        // Issue 12: choosing a patient from the side menu's list sends the app's patient message, and the side
        // menu becomes that patient's context menu, whose items open their pages.
        [Fact]
        public async Task PatientFromTheListOpensTheirContextMenu()
        {
            await AtHome();
            await Do("tap Patients");
            await Do("type \"Find Patients\" Lerato");
            await Finds("Lerato Mokoena", i => i.Tap != null);
            await Do("tap \"Lerato Mokoena\"");
            await Finds("View Patient documents", i => i.Tap != null);
            await Do("tap Patient Home");
            await Shows("Patient Home");
        }

        // Issue 12: a patient found online is downloaded by their home page; the details page shows them, and
        // saving it keeps the lookups picked on it and goes home.
        [Fact]
        public async Task PatientFoundOnlineIsDownloadedAndTheirDetailsSave()
        {
            await AtPatientHome("Sipho Dlamini");
            await Do("tap Patient Details");
            Assert.True(await Host.WaitFor(s => s.Find("First Name", i => i.Type != null)?.Text == "First Name: Sipho"), (await Host.Capture()).Render());
            foreach (var pick in new[] { "Title Mr", "\"Identification Type\" \"South African ID\"", "\"Gender at Birth\" Male", "Nationality \"South African\"", "Race African", "\"Home Language\" English" })
                await Do("pick " + pick);
            await Do("type \"Cell Number\" 0820000002");
            await Do("tap Save");
            var repo = FreshMvvm.FreshIOC.Container.Resolve<Torretec.Interfaces.IRepoService<SQLite.SQLiteAsyncConnection>>();
            Guid? gender = null;
            for (var waited = 0; waited < 30 && gender == null; waited++, await Task.Delay(1000))
                gender = (await repo.Database.FindAsync<CYVOVAN.Core.Models.Mobile.Patient>(Guid.Parse("8d7e6f50-4a3b-4c2d-9e1f-0a1b2c3d4e02")))?.Gender;
            Assert.Equal(Guid.Parse("b2000000-0000-4000-9000-000000000001"), gender);
            await Shows("Patient Home");
        }

        // Issue 27: a downloaded patient belongs to the selected project, so the list finds them on the device
        // when the online search can't run.
        [Fact]
        public async Task DownloadedPatientIsListedOffline()
        {
            await AtPatientHome("Lerato Mokoena");
            await AtHome();
            await Do("network off");
            try
            {
                await Do("tap Patients");
                await Do("type \"Find Patients\" Mokoena");
                await Finds("No internet connection available to search online", i => true);
                await Finds("Lerato Mokoena", i => i.Tap != null);
            }
            finally { await Do("network on"); }
        }

        // Issue 27: a downloaded patient's details show their identification type from the lookups.
        [Fact]
        public async Task DownloadedPatientShowsTheirIdentificationType()
        {
            await AtPatientHome("Lerato Mokoena");
            await Do("tap Patient Details");
            await Finds("Identification Type: South African ID", i => i.Pick != null);
        }

        // Issue 27: the patient's banner, downloaded with them, shows on their home page.
        [Fact]
        public async Task PatientHomeShowsTheirBanner()
        {
            await AtPatientHome("Sipho Dlamini");
            await Finds("Allergic to penicillin", i => true);
        }

        // Issue 22: the Home tile that the project's barcode setting adds scans the camera's picture of a
        // patient's ID number barcode and finds them; the one patient found on the device opens.
        [Fact]
        public async Task BarCodeTileFindsThePatientByTheirIdNumber()
        {
            await AtHome();
            var pixels = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.CODE_128, Options = new ZXing.Common.EncodingOptions { Width = 400, Height = 120 } }.Write("9005045800082");
            var image = TestSetup.TempFile("barcode.png");
            using (var bitmap = new SkiaSharp.SKBitmap(pixels.Width, pixels.Height, SkiaSharp.SKColorType.Bgra8888, SkiaSharp.SKAlphaType.Premul))
            {
                System.Runtime.InteropServices.Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
                System.IO.File.WriteAllBytes(image, SkiaSharp.SKImage.FromBitmap(bitmap).Encode(SkiaSharp.SKEncodedImageFormat.Png, 100).ToArray());
            }
            await Do("barcode " + image);
            await Do("tap Bar Code");
            Assert.True(await Host.WaitFor(s => s.Find("First Name", i => i.Type != null)?.Text == "First Name: Sipho"), (await Host.Capture()).Render());
        }
    }
}
