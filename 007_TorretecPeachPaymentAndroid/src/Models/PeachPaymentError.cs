using Torretec.Interfaces;

namespace Torretec.Common.Models
{
    /// <summary>
    /// A failed checkout as the payment screen reports it.
    /// </summary>
    public class PeachPaymentError : IPeachPaymentError
    {
        public string ErrorDescription { get; set; }
    }
}
