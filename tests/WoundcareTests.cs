using System.Threading.Tasks;
using AndroidHost;
using Xunit;

namespace DorveLor.Tests
{
    // Woundcare: a consultation's assessment, its wounds and progresses.
    public class WoundcareTests : AppTest
    {
        public WoundcareTests(AppFixture app) : base(app) { }

        // Issue 12: a saved woundcare assessment adds the consultation's wound and progress lists; a wound saved
        // from its form, with the looked-up location, category and types, is listed there.
        [Fact]
        public async Task SavedAssessmentAddsWoundsAndAWoundIsListed()
        {
            await AtPatientHome("Sipho Dlamini");
            await Do("tap Consultation History");
            await Finds("05 Jan 2026", i => i.Tap != null);
            await Do("tap \"05 Jan 2026\"");
            await Finds("Woundcare Assessment", i => i.Tap != null);
            await Do("tap Woundcare Assessment");
            await Finds("Hospital", i => i.Pick != null);
            foreach (var field in new[] { "Pr No", "Referring Dr", "Assessment Done by", "Territory Manager", "Ward", "Location" })
                await Do($"type \"{field}\" 7");
            await Do("pick \"Sales Territory\" \"Gauteng North\"");
            await Do("pick Hospital \"Steve Biko Hospital\"");
            await Do("tap Save");
            await Finds("Assessment Wound List", i => i.Tap != null);
            await Do("tap Wounds");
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
    }
}
