using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CYVOVAN.Core.Models.Mobile;
using Newtonsoft.Json.Linq;
using SQLite;
using Torretec.Common.Sync;
using Torretec.Interfaces;
using Xunit;

namespace DorveLor.Tests
{
    // Questionnaire forms of a consultation: required fields, repeated instances, device-backed controls, bookings.
    public class FormTests : AppTest
    {
        public FormTests(AppFixture app) : base(app) { }

        internal static IRepoService<SQLiteAsyncConnection> Repo => FreshMvvm.FreshIOC.Container.Resolve<IRepoService<SQLiteAsyncConnection>>();

        // What a query comes to give within half a minute, else its last answer.
        internal static async Task<T> Eventually<T>(Func<Task<T>> get, Func<T, bool> ready)
        {
            var got = await get();
            for (var waited = 0; waited < 30 && !ready(got); waited++, await Task.Delay(1000))
                got = await get();
            return got;
        }

        // A record on the server, read through the app's own web client, or null.
        internal static async Task<JObject> Server(string url)
        {
            var got = await FreshMvvm.FreshIOC.Container.Resolve<IWebApiComms>().GetAsync<string>(url);
            return got.Success && !string.IsNullOrEmpty(got.Data) ? JObject.Parse(got.Data) : null;
        }

        // The record once it is on the server as wanted; null if it doesn't come.
        internal static async Task<JObject> OnServer(string url, Func<JObject, bool> ready) =>
            await Eventually(async () => await Server(url) is JObject o && ready(o) ? o : null, o => o != null);

        // The queued action that matches, once it has run; it must have succeeded.
        internal static async Task Processed(System.Linq.Expressions.Expression<Func<SyncAction, bool>> which)
        {
            var action = await Eventually(() => Repo.Database.Table<SyncAction>().Where(which).FirstOrDefaultAsync(), a => a?.Processed == true);
            Assert.True(action?.Processed, action?.ErrorResponse);
        }

        // The bytes of a document on the server (sent base64 by the upload visitor).
        internal static async Task<byte[]> ServerBytes(Guid documentId) =>
            Convert.FromBase64String((string)(await OnServer($"api/DigitalCabinetDocument/{documentId}", o => o["Data"] != null))?["Data"] ?? "");

        // An empty required barcode is refused with the form's message, and no worklist export is queued.
        [Fact]
        public async Task EmptyRequiredBarcodeIsRefusedAndNotExported()
        {
            await AtConsultation("05 Jan 2026");
            await Do("tap Chest X-ray");
            await Finds("Barcode", i => i.Type != null);
            await Do("type Barcode \"\"");
            var exports = await Repo.Database.Table<SyncAction>().Where(a => a.CustomSyncType == "TBExcelModality").CountAsync();
            await Do("tap Save");
            await Finds("Not Saved. 1 validation error(s) needs your attention", i => i.Kind == "toast");
            Assert.Equal(exports, await Repo.Database.Table<SyncAction>().Where(a => a.CustomSyncType == "TBExcelModality").CountAsync());
        }

        // A Multiple group lists its instances by date; two are added, one edited and one deleted.
        // one added after the delete is a new instance beside the one left.
        [Fact]
        public async Task ReadingsAreAddedEditedAndDeleted()
        {
            await AtConsultation("05 Jan 2026");
            await Do("tap Readings");
            foreach (var day in new[] { "2026-11-01", "2026-11-02" })
            {
                await Do("tap \"Add New\"");
                await Finds("Blood pressure", i => i.Type != null);
                await Do($"pick \"Reading date\" {day}");
                await Do("type \"Blood pressure\" 120");
                await Do("tap Save");
            }
            await Taps("02 Nov 2026");
            await Do("answer \"Edit Readings\"");
            await Finds("Blood pressure: 120", i => i.Type != null);
            await Do("pick \"Reading date\" 2026-11-03");
            await Do("tap Save");
            // A date picked alone is at midnight, on a 24-hour clock.
            await Finds("03 Nov 2026 - 00:00", i => i.Tap != null);
            await Do("tap \"01 Nov 2026\"");
            await Do("answer \"Delete Readings\"");
            Assert.True(await AndroidHost.Host.WaitFor(s => s.Find("01 Nov 2026", i => true) == null && s.Find("03 Nov 2026", i => true) != null));
            await Do("tap \"Add New\"");
            await Finds("Blood pressure", i => i.Type != null);
            await Do("pick \"Reading date\" 2026-11-04");
            await Do("type \"Blood pressure\" 130");
            await Do("tap Save");
            Assert.True(await AndroidHost.Host.WaitFor(s => s.Find("03 Nov 2026", i => true) != null && s.Find("04 Nov 2026", i => true) != null));
        }

        // A photo, a signature and the consultation's position are saved with the form: the photo and the
        // signature reach the server as documents with their bytes, the position as the consultation's.
        [Fact]
        public async Task PhotoSignatureAndPositionReachTheServer()
        {
            var photo = TestSetup.TempFile("wound.png");
            File.WriteAllBytes(photo, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAgAAAAICAIAAABLbSncAAAAEUlEQVR4nGM4YWSEFTEMLQkAc/tLAZi7j8gAAAAASUVORK5CYII="));
            await Do("position -26.2041 28.0473");
            await AtConsultation("05 Jan 2026");
            await Do("tap Attachments");
            await Do($"photo {photo}");
            await Do("tap fa-picture");
            await Do("tap fa-camera");
            await Do("tap fa-check");
            await Do("tap EditCommand");
            await Do("type \"Sign here\" Thandi");
            await Do("tap Save");
            await Finds("Signed on", i => true);
            await Do("tap Save");
            Task<Guid> Document(Guid item) => Eventually(async () => (await Repo.Database.Table<DigitalCabinet>()
                .Where(c => c.ReferenceTableName == "QuestionnaireItemPropertyItem" && c.ReferenceId == item).FirstOrDefaultAsync())?.DigitalCabinetDocumentId ?? Guid.Empty, id => id != Guid.Empty);
            Assert.Equal(File.ReadAllBytes(photo), await ServerBytes(await Document(new Guid("d4000000-0000-4000-8000-000000000013"))));
            Assert.NotEmpty(await ServerBytes(await Document(new Guid("d4000000-0000-4000-8000-000000000014"))));
            Assert.NotNull(await OnServer("api/Consultation/e3000000-0000-4000-8000-000000000001", o => (double?)o["Lat"] == -26.2041 && (double?)o["Long"] == 28.0473));
        }

        // The booking control offers the consultation type's slots; the picked one is booked on the server
        // and its id kept in the answer.
        [Fact]
        public async Task PickedSlotIsBooked()
        {
            await AtConsultation("05 Jan 2026");
            await Do("tap Follow-up");
            await Do("tap BookingCommand");
            await Do($"tap {DateTime.Now.Day}");
            await Taps("Available");
            await Finds("Booking @", i => i.Tap != null);
            await Do("tap Save");
            var item = new Guid("d4000000-0000-4000-8000-000000000015");
            var answer = await Eventually(() => Repo.Database.Table<QuestionnaireItemPropertyItemAnswer>()
                .Where(a => a.QuestionnaireItemPropertyItemId == item && a.GuidValue != null).FirstOrDefaultAsync(), a => a != null);
            Assert.NotNull(await OnServer($"api/scheduledBooking/{answer?.GuidValue}", o => (string)o["PartyId"] == "8d7e6f50-4a3b-4c2d-9e1f-0a1b2c3d4e02"));
        }
    }
}
