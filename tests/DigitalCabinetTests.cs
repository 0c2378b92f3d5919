using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CYVOVAN.Core.Models.Mobile;
using Torretec.Common.Sync;
using Xunit;
using static DorveLor.Tests.FormTests;

namespace DorveLor.Tests
{
    // The digital cabinet of a patient and of a consultation: documents added, uploaded, opened, deleted and downloaded.
    public class DigitalCabinetTests : AppTest
    {
        public DigitalCabinetTests(AppFixture app) : base(app) { }

        // A document added on the open cabinet page through its "+" and the device's camera or file picker.
        async Task Add(string device, string file, string choice, string description)
        {
            await Do("tap AddDocumentCommand");
            await Do($"{device} {file}");
            await Do("tap \"Select new Document\"");
            await Do($"answer {choice}");
            await Do($"type \"Document Description\" \"{description}\"");
            await Do("tap Save");
            await Finds(description, i => i.Tap != null);
        }

        async Task<Guid> DocumentOf(string description) =>
            (await Repo.Database.Table<DigitalCabinet>().Where(c => c.Description == description).FirstAsync()).DigitalCabinetDocumentId;

        // A file and a photo added to Sipho's cabinet, and a file to a consultation's Documents, are listed and
        // reach the server with their bytes.
        [Fact]
        public async Task AddedDocumentsAreListedAndUploaded()
        {
            var pdf = TestSetup.TempFile("summary.pdf");
            File.WriteAllText(pdf, "%PDF-1.4\n% discharge summary\n");
            var photo = TestSetup.TempFile("heel.png");
            File.WriteAllBytes(photo, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAgAAAAICAIAAABLbSncAAAAEUlEQVR4nGM4YWSEFTEMLQkAc/tLAZi7j8gAAAAASUVORK5CYII="));
            await AtPatientHome("Sipho Dlamini");
            await Do("tap \"View Patient documents\"");
            await Add("file", pdf, "File", "Discharge summary");
            await Add("photo", photo, "Camera", "Heel photo");
            await AtConsultation("05 Jan 2026");
            await Do("tap Documents");
            await Add("file", pdf, "File", "Lab report");
            // A new file attached to the consultation's document keeps it the consultation's.
            await Do("tap \"Lab report\"");
            await Do("answer \"View / Edit Details\"");
            await Finds("Lab report", i => i.Type != null);
            await Do($"file {pdf}");
            await Do("tap \"Select new Document\"");
            await Do("answer File");
            await Do("tap Save");
            await Finds("Lab report", i => i.Tap != null);
            var labReport = await Repo.Database.Table<DigitalCabinet>().Where(c => c.Description == "Lab report").FirstAsync();
            Assert.Equal(("Consultation", "Consultation"), (labReport.Context, labReport.ReferenceTableName));
            Assert.Equal(File.ReadAllBytes(pdf), await ServerBytes(await DocumentOf("Discharge summary")));
            Assert.Equal(File.ReadAllBytes(photo), await ServerBytes(await DocumentOf("Heel photo")));
            Assert.Equal(File.ReadAllBytes(pdf), await ServerBytes(await DocumentOf("Lab report")));
        }

        // The referral letter on the server reaches Sipho's cabinet through broker messages (the cabinet entry
        // and its document, which the download visitor writes to a file) and opens there, while a document whose
        // data can't be read fails its download and isn't stored; a picture added beside it opens too, and is
        // deleted, here and on the server.
        [Fact]
        public async Task ServerDocumentArrivesAndOpensAndAPictureIsDeleted()
        {
            await AtPatientHome("Sipho Dlamini");
            var damaged = Guid.NewGuid();
            Assert.True((await FreshMvvm.FreshIOC.Container.Resolve<Torretec.Interfaces.IWebApiComms>().PostAsync<object>("api/DigitalCabinetDocument/create",
                new { Id = damaged, DocumentName = "Damaged scan.pdf", FileData = "not base64" })).Success);
            using (var http = new System.Net.Http.HttpClient())
                (await http.PostAsync(TestSetup.Server + "/comms/api/notification", new System.Net.Http.StringContent(
                    "{\"Users\":[\"5b0c6c1e-3f1a-4d8e-9a51-1d2f7e0a9c01\"],\"MessageActions\":[{\"Type\":\"DigitalCabinetDocument\",\"AffectedId\":\"e5100000-0000-4000-8000-000000000001\"}," +
                    $"{{\"Type\":\"DigitalCabinetDocument\",\"AffectedId\":\"{damaged}\"}}," +
                    "{\"Type\":\"DigitalCabinet\",\"AffectedId\":\"e5200000-0000-4000-8000-000000000001\"}]}", System.Text.Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
            Guid document = new Guid("e5100000-0000-4000-8000-000000000001"), entry = new Guid("e5200000-0000-4000-8000-000000000001");
            await Eventually(() => Repo.Database.Table<DigitalCabinetDocument>().Where(d => d.Id == document && d.FilePath != null).CountAsync(), n => n > 0);
            await Eventually(() => Repo.Database.Table<DigitalCabinet>().Where(d => d.Id == entry).CountAsync(), n => n > 0);
            Assert.NotNull(await Eventually(() => Repo.Database.Table<SyncAction>().Where(a => a.AffectedId == damaged && a.FailedCount > 0).FirstOrDefaultAsync(), a => a != null));
            Assert.Equal(0, await Repo.Database.Table<DigitalCabinetDocument>().Where(d => d.Id == damaged).CountAsync());
            await Do("tap \"View Patient documents\"");
            await Taps("Referral letter");
            await Do("answer \"Open Document\"");
            var opened = Xamarin.Essentials.Launcher.Requests.Last();
            Assert.EndsWith("Referral letter.pdf", opened);
            Assert.StartsWith("%PDF", File.ReadAllText(opened.Substring("file ".Length)));

            var photo = TestSetup.TempFile("scan.png");
            File.WriteAllBytes(photo, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAgAAAAICAIAAABLbSncAAAAEUlEQVR4nGM4YWSEFTEMLQkAc/tLAZi7j8gAAAAASUVORK5CYII="));
            await Add("photo", photo, "Camera", "Rash photo");
            var cabinet = (await Repo.Database.Table<DigitalCabinet>().Where(c => c.Description == "Rash photo").FirstAsync()).Id;
            Assert.NotNull(await OnServer($"api/DigitalCabinet/{cabinet}", o => true));
            await Do("tap \"Rash photo\"");
            await Do("answer \"Open Document\"");
            Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(Xamarin.Essentials.Launcher.Requests.Last().Substring("file ".Length)));
            await Do("tap \"Rash photo\"");
            await Do("answer Delete");
            await Do("answer Delete");
            Assert.True(await AndroidHost.Host.WaitFor(s => s.Find("Rash photo", i => true) == null));
            Assert.Null(await Eventually(() => Server($"api/DigitalCabinet/{cabinet}"), o => o == null));
        }
    }
}
