using Torretec.Interfaces;

namespace Torretec.Common.Models
{
    /// <summary>
    /// A failed card checkout.
    /// </summary>
    public class PeachPaymentError : IPeachPaymentError
    {
        public string ErrorDescription { get; set; }
    }
}
