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

        // The consultation's context menu opens a form whose saving queues the worklist
        // export, which puts the patient's row on the share.
        [Fact]
        public async Task SavedChestXrayPutsThePatientOnTheWorklist()
        {
            await AtConsultation("05 Jan 2026");
            await Taps("Chest X-ray");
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
            await Taps("Symptoms");
            Assert.True(await Host.WaitFor(s => s.Find("Gender", i => i.Pick != null)?.Text.EndsWith("(Male, Female)") == true), (await Host.Capture()).Render());
        }

        // A notification tap naming the patient's consultation that awaits payment opens its menu; its
        // status page offers the card payment (beside a voucher), whose checkout is left unpaid, and the page says so.
        // Its chat shows a message typed there with its sender, and sends it to the server.
        [Fact]
        public async Task NotificationTapOpensTheConsultationWhoseCheckoutStaysUnpaidAndChatSends()
        {
            await AtPatientHome("Sipho Dlamini");
            await Do("intent [{\"Type\":\"Consultation\",\"AffectedId\":\"e3000000-0000-4000-8000-000000000002\"}]");
            await Taps("Consultation Status");
            await Finds("Pay", i => i.Kind == "button");
            await Do("tap Pay");
            (await TestSetup.Dialog("No payment details stored")).Answer("Ok");
            await Finds("Payment Required", i => i.Kind == null);

            await Do("tap \"Request chat\"");
            await Shows("Virtual Consultation Chat");
            var message = "Hello " + Guid.NewGuid().ToString("N").Substring(0, 6);
            await Do($"type \"Type a message...\" \"{message}\"");
            await Finds("Thandi Nkosi: " + message, i => i.Kind == null);
            var thread = await FormTests.Repo.Database.Table<CYVOVAN.Core.Models.Mobile.ConsultationThread>().Where(t => t.Message == message).FirstAsync();
            Assert.NotNull(await FormTests.OnServer($"api/ConsultationThread/{thread.Id}", o => (string)o["Message"] == message));
        }

        // The consultation's Details: an updated medical aid number is saved and reaches the server.
        [Fact]
        public async Task UpdatedDetailsReachTheServer()
        {
            await AtConsultation("07 Jan 2026", "Lerato Mokoena");
            await Finds("Medical Aid Number", i => i.Type != null);
            await Do("type \"Medical Aid Number\" MA7007");
            await Do("tap Update");
            await Finds("Consultation Saved", i => i.Kind == "toast");
            Assert.NotNull(await FormTests.OnServer("api/Consultation/e3000000-0000-4000-8000-000000000007", o => (string)o["MedicalAidNumber"] == "MA7007"));
        }

        // A broker message of type ConsultationType, sent through the comms server, downloads the type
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
            await FormTests.Processed(a => a.Id == id);
        }

        // The consultation type's workflows offer Complete; once run, the consultation's menu offers its
        // completed details, and its details are read-only, as the completed workflow says.
        [Fact]
        public async Task CompleteLeadsToReadOnlyCompletedDetails()
        {
            await AtConsultation("09 Jan 2026", "Nomsa Khumalo");
            await Taps("Complete");
            await AtConsultation("09 Jan 2026", "Nomsa Khumalo");
            await Finds("Completed Details", i => i.Tap != null);
            await Do("tap Details");
            static bool Disabled(Xamarin.Forms.Element e) => e != null && (e is Xamarin.Forms.VisualElement { IsEnabled: false } || Disabled(e.Parent));
            Assert.True(await Host.WaitFor(s => s.Find("Medical Aid Number", i => i.Type != null) is Screen.Item entry && Disabled(entry.Element)), (await Host.Capture()).Render());
        }

        // Cancel asks first, then the consultation shows its cancelled details.
        [Fact]
        public async Task CancelShowsTheCancelledDetails()
        {
            await AtConsultation("10 Jan 2026", "Nomsa Khumalo");
            await Taps("Cancel");
            (await TestSetup.Dialog("Are you sure you would like to cancel this consultation")).Answer("Yes");
            await Shows("Process Cancelled");
        }

        // The practitioner's scheduled consultation, downloaded with its patient at sign-in, is listed
        // under its day and opens; the list is searched by the patient's name.
        [Fact]
        public async Task ScheduledConsultationIsListedAndOpens()
        {
            await AtHome();
            await Do("tap Scheduled Consultations");
            await Do("type \"Find Patients\" Thabo");
            await Finds("No Scheduled Consultations", i => i.Kind == null);
            await Do("type \"Find Patients\" nomsa");
            await Taps("07 Jan 2030");
            await Taps("Nomsa Khumalo");
            await Shows("Existing Consultation");
        }

        // A consultation awaiting payment takes a voucher: a wrong code gets its message, a valid one pays
        // the reserve fee and the consultation is requested.
        [Fact]
        public async Task VoucherPaysTheReserveFee()
        {
            await AtConsultation("08 Jan 2026", "Nomsa Khumalo");
            await Do("tap Consultation Status");
            await Finds("Use voucher", i => i.Kind == "button");
            await Do("tap Use voucher");
            (await TestSetup.Dialog("Voucher Code Required")).Answer("WRONG1");
            await Finds("Voucher is not valid", i => i.Kind == null);
            await Do("tap Use voucher");
            (await TestSetup.Dialog("Voucher Code Required")).Answer("CLINIC150");
            await Finds("Please wait for a Doctor to accept the request", i => i.Kind == null);
        }

        // A broker message of type ScheduledBooking brings the booking (the download stores it, its visitor
        // fetches its time slots); the list shows it, its refresh runs without an error, and the booking opens a
        // consultation of the booked patient.
        [Fact]
        public async Task ScheduledBookingMessageIsListedAndOpens()
        {
            await AtHome();
            await Do("tap Scheduled Bookings");
            using (var http = new System.Net.Http.HttpClient())
                (await http.PostAsync(TestSetup.Server + "/comms/api/notification", new System.Net.Http.StringContent(
                    $"{{\"Users\":[\"5b0c6c1e-3f1a-4d8e-9a51-1d2f7e0a9c01\"],\"MessageActions\":[{{\"Id\":\"{Guid.NewGuid()}\",\"Type\":\"ScheduledBooking\",\"AffectedId\":\"e4000000-0000-4000-8000-000000000002\"}}]}}",
                    System.Text.Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
            await Finds("Lerato Mokoena", i => i.Tap != null);
            await Do("tap RefreshCommand");
            await FormTests.Processed(a => a.FriendlyName == "Scheduled Bookings");
            await Do("tap \"Lerato Mokoena\"");
            await Shows("Existing Consultation");
        }
    }
}
