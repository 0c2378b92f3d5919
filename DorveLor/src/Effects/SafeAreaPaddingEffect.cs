using Xamarin.Forms;

namespace DorveLor.Effects
{
    /// <summary>
    /// Pads an element by the device's safe-area insets on the chosen sides; the platform effect
    /// registered as "DorveLor.SafeAreaPaddingEffect" applies it, and without one nothing changes.
    /// </summary>
    public class SafeAreaPaddingEffect : RoutingEffect
    {
        public SafeAreaPaddingEffect() : base("DorveLor.SafeAreaPaddingEffect")
        {
        }

        public bool Top { get; set; }

        public bool Bottom { get; set; }
    }
}
