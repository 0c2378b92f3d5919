using System.Threading.Tasks;
using AndroidHost;
using Com.Oppwa.Mobile.Connect.Checkout.Dialog;
using Xunit;

namespace DorveLor.Tests
{
    // Payment Methods: the user's saved cards.
    public class PaymentTests : AppTest
    {
        public PaymentTests(AppFixture app) : base(app) { }

        // Add card reserves R1 through the card checkout; the checkout is left unpaid, so no card is listed.
        [Fact]
        public async Task AddedCardWhoseCheckoutIsLeftUnpaidIsNotListed()
        {
            await AtHome();
            await Do("tap \"Payment Methods\"");
            await Shows("Payment Options");
            var opened = CheckoutActivity.Opened.Count;
            await Do("tap \"Add card\"");
            (await TestSetup.Dialog("R1 Reservation")).Answer("Ok");
            Assert.True(await Host.WaitFor(s => CheckoutActivity.Opened.Count > opened), (await Host.Capture()).Render());
            await Finds("You have no cards", i => i.Kind == null);
        }
    }
}
