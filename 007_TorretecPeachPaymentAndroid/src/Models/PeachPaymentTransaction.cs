using Torretec.Interfaces;

namespace Torretec.Common.Models
{
    /// <summary>
    /// A finished checkout as the payment screen reports it.
    /// </summary>
    public class PeachPaymentTransaction : IPeachPaymentTransaction
    {
        public bool IsAsync { get; set; }
        public string ResourcePath { get; set; }
    }
}
