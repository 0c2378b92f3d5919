using System;
using System.Threading.Tasks;
using CYVOVAN.Core.Models.Mobile;
using Xunit;

namespace DorveLor.Tests
{
    // The practitioner's Home tiles that the seed reaches: a questionnaire of its own and the scheduled bookings.
    public class HomeTileTests : AppTest
    {
        public HomeTileTests(AppFixture app) : base(app) { }

        // A questionnaire not tied to a consultation (its category of type 4) opens from its Home tile, and
        // its form is saved and sent to the server; its required visitor is refused empty.
        [Fact]
        public async Task QuestionnaireTileFormIsSavedAndSent()
        {
            await AtHome();
            await Do("tap \"Visitor Register\"");
            await Finds("Visitor", i => i.Type != null);
            await Do("tap Save");
            await Finds("Not Saved. 1 validation error(s) needs your attention", i => i.Kind == "toast");
            await Do("type Visitor \"Jane Doe\"");
            await Do("tap Save");
            var group = Guid.Parse("d2000000-0000-4000-8000-000000000002");
            await FormTests.Processed(a => a.AffectedId == group);
            Assert.Equal(1, await FormTests.Repo.Database.Table<QuestionnaireItemPropertyItemAnswer>().Where(a => a.StringValue == "Jane Doe").CountAsync());
        }

        // With the bookings permission, Home has the Scheduled Bookings tile, which opens its page.
        [Fact]
        public async Task ScheduledBookingsTileOpensItsPage()
        {
            await AtHome();
            await Finds("Scheduled Bookings", i => i.Tap != null && i.Text?.Contains("View all") == false);
            await Do("tap \"Scheduled Bookings\"");
            await Shows("Scheduled Bookings");
        }
    }
}
