using System;
using System.Linq;
using System.Threading.Tasks;
using AndroidHost;
using CYVOVAN.Core.Models.Mobile;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorveLor.Tests
{
    // Woundcare: a consultation's assessment, its wounds and progresses.
    public class WoundcareTests : AppTest
    {
        public WoundcareTests(AppFixture app) : base(app) { }

        static readonly Guid Consultation = Guid.Parse("e3000000-0000-4000-8000-000000000001");

        // The 05 Jan consultation's assessment saved from its form, which adds its wound list, and a wound saved
        // there, with the looked-up location, category and types, unless the consultation has one already.
        async Task AtWoundList()
        {
            await AtPatientHome("Sipho Dlamini");
            await Do("tap Consultation History");
            await Taps("05 Jan 2026");
            await Taps("Woundcare Assessment");
            await Finds("Hospital", i => i.Pick != null);
            foreach (var field in new[] { "Pr No", "Referring Dr", "Assessment Done by", "Territory Manager", "Ward", "Location" })
                await Do($"type \"{field}\" 7");
            await Do("pick \"Sales Territory\" \"Gauteng North\"");
            await Do("pick Hospital \"Steve Biko Hospital\"");
            await Do("tap Save");
            await Finds("Assessment Wound List", i => i.Tap != null);
            await Do("tap Wounds");
            var repo = FormTests.Repo;
            if (await repo.Database.Table<WoundcareWound>().Where(w => w.WoundcareAssessmentId == Consultation).CountAsync() > 0)
                return;
            await Do("tap \"Add new  Wound\"");
            await Finds("Wound Category", i => i.Pick != null);
            await Do("pick \"Wound Location\" \"Left heel\"");
            await Do("pick \"Wound Category\" Ulcer");
            foreach (var tap in new[] { "Wound Type", "Pressure ulcer", "Wound Sub Type", "Stage 2" })
                await Do($"tap \"{tap}\"");
            foreach (var field in new[] { "Primary Diagnosis", "Secondary Diagnosis", "ICD10 Codes", "PMB" })
                await Do($"type \"{field}\" 7");
            await Do("tap Save");
            await Finds("Pressure ulcer", i => i.Kind == "item");
        }

        // The consultation as the server holds it (its woundcare assessment with wounds and progresses), once it
        // meets the condition, read through the app's own web API client.
        static async Task<JObject> OnServer(Func<JObject, bool> condition)
        {
            var comms = FreshMvvm.FreshIOC.Container.Resolve<Torretec.Interfaces.IWebApiComms>();
            JObject held = null;
            for (var end = DateTime.Now.AddSeconds(30); DateTime.Now < end && !(held != null && condition(held)); await Task.Delay(500))
                held = JObject.Parse((await comms.GetAsync<string>($"api/Consultation/Overview/v3/{Consultation}")).Data ?? "{}");
            Assert.True(condition(held), held?.ToString());
            return held;
        }

        // A saved assessment adds the consultation's wound list; the assessment and a wound saved
        // from its form are uploaded and stand on the server.
        [Fact]
        public async Task SavedAssessmentAndWoundStandOnTheServer()
        {
            await AtWoundList();
            await Finds("Pressure ulcer", i => i.Kind == "item");
            await OnServer(c => (string)c["WoundcareAssessment"]?["Ward"] == "7"
                && c["WoundcareAssessment"]["WoundcareWoundDTOs"].Any(w => (string)w["PrimaryDiagnosis"] == "7"));
        }

        // A fresh install downloads the consultation with its woundcare: the assessment opens with its saved
        // values, and the wound list (offered with it) holds the wound.
        [Fact]
        public async Task DownloadedConsultationKeepsItsWoundcare()
        {
            await AtWoundList();
            await OnServer(c => c["WoundcareAssessment"]?["WoundcareWoundDTOs"].Any() == true);
            using var app = new Launcher();
            await app.SignIn("practitioner@clinic.test", "Practitioner1!");
            await app.Until("View list of Patients", 120);
            await app.Do("tap Patients");
            await app.Do("type \"Find Patients\" Sipho");
            await app.Until("Sipho Dlamini");
            foreach (var tap in new[] { "Sipho Dlamini", "Patient Home", "Consultation History" })
                await app.Do($"tap \"{tap}\"");
            await app.Until("05 Jan 2026");
            await app.Do("tap \"05 Jan 2026\"");
            await app.Do("tap \"Woundcare Assessment\"");
            await app.Until("[entry] Ward: 7");
            await app.Do("tap Wounds");
            await app.Until("| Ulcer | Left heel | Pressure ulcer |");
        }

        // The consultation's progress (the assessment's first) opened from its list's menu for editing.
        async Task EditProgress()
        {
            await Do("tap Progresses");
            await Do("tap OpenContextMenuCommand");
            await Do("answer \"Edit this  Woundcare Progress\"");
            await Finds("1. Left heel", i => i.Tap != null);
        }

        // A progress is uploaded with its wound's entry; the entry refuses an empty required field, then
        // saves its own row (not a new one under the consultation's id) and reopens with what was saved.
        [Fact]
        public async Task ProgressEntrySavesItsOwnRowAndReopensWithIt()
        {
            await AtWoundList();
            await EditProgress();
            foreach (var field in new[] { "Assessment Done by", "General Health", "Home Environment", "Mobility", "Nutritional Status", "Treatment Plan Description", "Medication", "Progress Made" })
                await Do($"type \"{field}\" Healing");
            await Do("tap Save");
            await Do("tap \"1. Left heel\"");
            await Finds("Moisture Balance", i => i.Type != null);
            foreach (var pick in new[] { "\"Chronic / Acute\" Chronic", "\"Wound Edge\" Attached", "\"Wound Bed Color\" Red", "\"Level of Exudate\" Low" })
                await Do("pick " + pick);
            await Do("tap Save");
            await Finds("Not Saved", i => i.Kind == "toast");
            foreach (var field in new[] { "\"Moisture Balance\" Moist", "\"Length (cm)\" 3", "\"Width (cm)\" 2", "\"Depth (cm)\" 1" })
                await Do("type " + field);
            // Each yes/no switch once, and twice (no) those that open more fields.
            foreach (var toggle in new[] { "Inflammation", "Infection", "Sloughy", "Infected", "Necrotic", "Epithelialization", "Granulation", "Tunneling", "Tunneling", "Undermining", "Undermining", "Debridement", "Debridement" })
                await Do("tap " + toggle);
            await Do("tap Save");
            await OnServer(c => c["WoundcareAssessment"]?["WoundcareProgressDTOs"].FirstOrDefault(p => (string)p["ProgressMade"] == "Healing")?["WoundcareWoundProgressDTOs"] is JArray entries
                && entries.Count == 1 && (string)entries[0]["MoistureBalance"] == "Moist");
            // Back closes the menu that the save opened, then leaves the progress for its consultation.
            for (var i = 0; i < 2 && (await Host.Capture()).Find("Progresses", x => x.Tap != null) == null; i++)
                await Do("back");
            await EditProgress();
            await Do("tap \"1. Left heel\"");
            await Finds("Moisture Balance: Moist", i => i.Type != null);
        }
    }
}
