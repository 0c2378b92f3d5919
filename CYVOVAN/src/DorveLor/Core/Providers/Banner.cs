/*
 * Plain data holder for a banner's text, icon, System.Drawing colour and identifier.
 */
namespace DorveLor.Core.Providers
{
    public class Banner
    {
        public string Text { get; set; }
        public string Icon { get; set; }
        public System.Drawing.Color Color { get; set; }
        public string Identifier { get; set; }
    }
}
