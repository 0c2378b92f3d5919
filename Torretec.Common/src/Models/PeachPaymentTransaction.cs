using Torretec.Interfaces;

namespace Torretec.Common.Models
{
    /// <summary>
    /// A finished card checkout: ResourcePath is where the server reads its outcome; IsAsync when
    /// the result arrives later through a redirect.
    /// </summary>
    public class PeachPaymentTransaction : IPeachPaymentTransaction
    {
        public bool IsAsync { get; set; }
        public string ResourcePath { get; set; }
    }
}
