using System;
using System.Linq;
using System.Threading.Tasks;
using AndroidHost;
using Xunit;

namespace DorveLor.Tests
{
    // A consultation's jobs: its questionnaire forms, their exports, its status and payment.
    public class ConsultationTests : AppTest
    {
        public ConsultationTests(AppFixture app) : base(app) { }

        // Issues 12 and 14: the consultation's context menu opens a form whose saving queues the worklist
        // export, which puts the patient's row on the share.
        [Fact]
        public async Task SavedChestXrayPutsThePatientOnTheWorklist()
        {
            await AtConsultation("05 Jan 2026");
            await Finds("Chest X-ray", i => i.Tap != null);
            await Do("tap Chest X-ray");
            await Finds("Barcode", i => i.Type != null);
            await Do("type Barcode TB" + Guid.NewGuid().ToString("N").Substring(0, 6));
            WorklistTests.OnShare(delete: true);
            await Do("tap Save");
            string name = null;
            for (var waited = 0; waited < 60 && name == null; waited++, await Task.Delay(1000))
                try { name = WorklistTests.OnShare().RowsUsed().Single(r => r.Cell(1).GetString().StartsWith("9005045800082-")).Cell(3).GetString(); }
                catch (Exception) { }
            Assert.Equal("Dlamini^Sipho", name);
        }

        // A form's picker offers the values of its questionnaire lookup group.
        [Fact]
        public async Task FormPickerOffersItsLookupGroup()
        {
            await AtConsultation("05 Jan 2026");
            await Finds("Symptoms", i => i.Tap != null);
            await Do("tap Symptoms");
            Assert.True(await Host.WaitFor(s => s.Find("Gender", i => i.Pick != null)?.Text.EndsWith("(Male, Female)") == true), (await Host.Capture()).Render());
        }

        // Issue 13: a notification tap naming the patient's consultation that awaits payment opens its menu; its
        // status page asks for the card payment, whose checkout is left unpaid, and the page says so.
        [Fact]
        public async Task NotificationTapOpensTheConsultationAndItsCheckoutStaysUnpaid()
        {
            await AtPatientHome("Sipho Dlamini");
            await Do("intent [{\"Type\":\"Consultation\",\"AffectedId\":\"e3000000-0000-4000-8000-000000000002\"}]");
            await Finds("Consultation Status", i => i.Tap != null);
            await Do("tap Consultation Status");
            (await TestSetup.Dialog("No payment details stored")).Answer("Ok");
            (await TestSetup.Dialog("No payment details stored")).Answer("Cancel");
            await Finds("Payment Required", i => i.Kind == null);
        }

        // Issue 22: a broker message of type ConsultationType, sent through the comms server, downloads the type
        // with its lookup category, which the app stores: its sync action is done.
        [Fact]
        public async Task ConsultationTypeMessageIsDownloaded()
        {
            await AtHome();
            var id = Guid.NewGuid();
            using (var http = new System.Net.Http.HttpClient())
                (await http.PostAsync(TestSetup.Server + "/comms/api/notification", new System.Net.Http.StringContent(
                    $"{{\"Users\":[\"5b0c6c1e-3f1a-4d8e-9a51-1d2f7e0a9c01\"],\"MessageActions\":[{{\"Id\":\"{id}\",\"Type\":\"ConsultationType\",\"AffectedId\":\"c7000000-0000-4000-8000-000000000001\"}}]}}",
                    System.Text.Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
            var repo = FreshMvvm.FreshIOC.Container.Resolve<Torretec.Interfaces.IRepoService<SQLite.SQLiteAsyncConnection>>();
            Torretec.Common.Sync.SyncAction action = null;
            for (var waited = 0; waited < 30 && action?.Processed != true; waited++, await Task.Delay(1000))
                action = await repo.Database.Table<Torretec.Common.Sync.SyncAction>().Where(a => a.Id == id).FirstOrDefaultAsync();
            Assert.True(action?.Processed, action?.ErrorResponse);
        }
    }
}
