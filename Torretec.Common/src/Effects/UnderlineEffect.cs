using Xamarin.Forms;

namespace Torretec.Common.Effects
{
    /// <summary>
    /// Underlines a label's text; the platform project supplies the effect "Torretec.UnderlineEffect".
    /// </summary>
    public class UnderlineEffect : RoutingEffect
    {
        public UnderlineEffect() : base("Torretec.UnderlineEffect")
        {
        }
    }
}
