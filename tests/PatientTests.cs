using System;
using System.Linq;
using System.Threading.Tasks;
using AndroidHost;
using Xunit;

namespace DorveLor.Tests
{
    // The patient jobs: the side menu's patient list, the online search, a patient's home and details.
    public class PatientTests : AppTest
    {
        public PatientTests(AppFixture app) : base(app) { }

        // Choosing a patient from the side menu's list sends the app's patient message, and the side
        // menu becomes that patient's context menu, whose items open their pages.
        [Fact]
        public async Task PatientFromTheListOpensTheirContextMenu()
        {
            await AtHome();
            await Do("tap Patients");
            await Do("type \"Find Patients\" Lerato");
            await Taps("Lerato Mokoena");
            await Finds("View Patient documents", i => i.Tap != null);
            await Do("tap Patient Home");
            await Shows("Patient Home");
        }

        // A patient found online is downloaded by their home page; the details page shows them with their
        // cell number, and saving it keeps the lookups picked on it and goes home.
        [Fact]
        public async Task PatientFoundOnlineIsDownloadedAndTheirDetailsSave()
        {
            await AtPatientHome("Sipho Dlamini");
            await Do("tap Patient Details");
            Assert.True(await Host.WaitFor(s => s.Find("First Name", i => i.Type != null)?.Text == "First Name: Sipho"), (await Host.Capture()).Render());
            foreach (var pick in new[] { "Title Mr", "\"Identification Type\" \"South African ID\"", "\"Gender at Birth\" Male", "Nationality \"South African\"", "Race African", "\"Home Language\" English" })
                await Do("pick " + pick);
            await Finds("Cell Number: 0820000002", i => i.Type != null);
            await Do("type Occupation Teacher");
            await Do("tap Save");
            var gender = await FormTests.Eventually(async () => (await FormTests.Repo.Database.FindAsync<CYVOVAN.Core.Models.Mobile.Patient>(Guid.Parse("8d7e6f50-4a3b-4c2d-9e1f-0a1b2c3d4e02")))?.Gender, g => g != null);
            Assert.Equal(Guid.Parse("b2000000-0000-4000-9000-000000000001"), gender);
            await Shows("Patient Home");
        }

        // A downloaded patient belongs to the selected project, so the list finds them on the device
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

        // A downloaded patient's details show their identification type from the lookups.
        [Fact]
        public async Task DownloadedPatientShowsTheirIdentificationType()
        {
            await AtPatientHome("Lerato Mokoena");
            await Do("tap Patient Details");
            await Finds("Identification Type: South African ID", i => i.Pick != null);
        }

        // The patient's banner, downloaded with them, shows on their home page.
        [Fact]
        public async Task PatientHomeShowsTheirBanner()
        {
            await AtPatientHome("Sipho Dlamini");
            await Finds("Allergic to penicillin", i => true);
        }

        // The Home tile that the project's barcode setting adds scans the camera's picture of a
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

        // The patient form once it has loaded the patient and rebuilt its fields (the same form shows each patient in turn).
        static async Task FormShows(string value)
        {
            for (var i = 0; i < 2; i++, await Task.Delay(500), await Host.Settle())
                Assert.True(await Host.WaitFor(s => s.Find("Loading...", i => i.Kind == null) == null && s.Find("First Name: " + value, i => i.Type != null) != null), (await Host.Capture()).Render());
        }

        // Patient Home offers the patient's tiles, and Consultation History lists their consultations.
        [Fact]
        public async Task PatientHomeAndConsultationHistoryShowThePatient()
        {
            await AtPatientHome("Sipho Dlamini");
            foreach (var tile in new[] { "Patient Details", "Digital Cabinet", "Symptoms", "Chest X-ray" })
                await Finds(tile, i => i.Tap != null);
            await Do("tap Consultation History");
            await Finds("06 Jan 2026 | General consultation", i => i.Tap != null);
            await Finds("05 Jan 2026 | General consultation", i => i.Tap != null);
        }

        // Leaving a changed form asks about its unsaved changes: Cancel stays on it, Save stores it, Ignore drops it.
        [Fact]
        public async Task UnsavedChangesAreKeptSavedOrIgnoredAsAnswered()
        {
            await AtPatientHome("Sipho Dlamini");
            await Do("tap Patient Details");
            await FormShows("Sipho");
            foreach (var pick in new[] { "Title Mr", "\"Identification Type\" \"South African ID\"", "\"Gender at Birth\" Male", "Nationality \"South African\"", "Race African", "\"Home Language\" English" })
                await Do("pick " + pick);
            await Do("type \"Cell Number\" 0820000002");
            await Do("type \"Home Doctor\" Ndlovu");
            await Do("back");
            (await TestSetup.Dialog("Unsaved changes")).Answer("Cancel");
            await Finds("Home Doctor: Ndlovu", i => i.Type != null);
            await Do("back");
            (await TestSetup.Dialog("Unsaved changes")).Answer("Save Changes");
            await Shows("Patient Home");
            string doctor = null;
            for (var waited = 0; waited < 20 && doctor != "Ndlovu"; waited++, await Task.Delay(500))
                doctor = (await FormTests.Repo.Database.FindAsync<CYVOVAN.Core.Models.Mobile.Patient>(Guid.Parse("8d7e6f50-4a3b-4c2d-9e1f-0a1b2c3d4e02"))).DoctorName;
            Assert.Equal("Ndlovu", doctor);

            await AtPatientHome("Lerato Mokoena");
            await Do("tap Patient Details");
            await FormShows("Lerato");
            await Do("type \"Home Doctor\" Ndlovu");
            await Do("back");
            (await TestSetup.Dialog("Unsaved changes")).Answer("Ignore Changes");
            await Shows("Patient Home");
            Assert.Null((await FormTests.Repo.Database.FindAsync<CYVOVAN.Core.Models.Mobile.Patient>(Guid.Parse("8d7e6f50-4a3b-4c2d-9e1f-0a1b2c3d4e03"))).DoctorName);
        }
    }

    // Jobs of a fresh install of their own, through the launcher run as a child process.
    public class NewAppPatientTests
    {
        // Add Patient (Home tile): an empty form is refused; a filled one is saved, opens the new patient's home and
        // is uploaded to the server with its cell number.
        [Fact]
        public async Task AddedPatientIsSavedAndUploadedAndAnEmptyOneRefused()
        {
            using var app = new Launcher();
            await app.SignIn("practitioner@clinic.test", "Practitioner1!");
            await app.Until("View list of Patients", 120);
            await app.Do("tap \"Add Patient\"");
            await app.Until("[entry] First Name: ");
            Assert.Contains("[toast] Not Saved.", await app.Do("tap Save"));
            foreach (var pick in new[] { "Title Ms", "\"Identification Type\" \"South African ID\"", "\"Gender at Birth\" Female", "Nationality \"South African\"", "Race African", "\"Home Language\" English", "\"Date of Birth\" 1992-02-02" })
                await app.Do("pick " + pick);
            foreach (var type in new[] { "\"First Name\" Zanele", "\"Last Name\" Khumalo", "\"Identification Number\" 9202020800087", "\"Current Age\" 33", "\"Cell Number\" 0820000009" })
                await app.Do("type " + type);
            await app.Do("tap Save");
            await app.Until("SpPatientHomePage");
            var search = new Newtonsoft.Json.Linq.JObject { ["Filters"] = new Newtonsoft.Json.Linq.JArray(new Newtonsoft.Json.Linq.JObject { ["FilterValue"] = "Zanele" }) };
            var found = await FormTests.Eventually(async () => (await Launcher.Server("api/patient/lazy", search)).FirstOrDefault(), f => f != null);
            Assert.Equal("Khumalo", (string)found?["LastName"]);
            using var http = await Launcher.AsPractitioner();
            Assert.Contains("0820000009", await http.GetStringAsync($"{TestSetup.Server}/api/person/contactDetails/{found?["Id"]}"));
        }
    }
}
