// Stand-in for Telerik.Documents.Common.Model and Telerik.Documents.Media: the colours the export code styles cells with.
namespace Telerik.Documents.Media
{
    public struct Color
    {
        public Color(byte a, byte r, byte g, byte b) { A = a; R = r; G = g; B = b; }
        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
    }

    /// <summary>
    /// Only three colours exist here; the library's Colors has a full set of named colours.
    /// </summary>
    public static class Colors
    {
        public static Color Black => new Color(255, 0, 0, 0);
        public static Color White => new Color(255, 255, 255, 255);
        public static Color LightGray => new Color(255, 211, 211, 211);
    }
}

namespace Telerik.Documents.Common.Model
{
    public enum ThemeColorType { Background1, Text1, Background2, Text2, Accent1, Accent2, Accent3, Accent4, Accent5, Accent6, Hyperlink, FollowedHyperlink }

    public class ThemableColor
    {
        public ThemableColor(Telerik.Documents.Media.Color color) { LocalValue = color; }

        public ThemableColor(ThemeColorType themeColorType, double? tintAndShade)
        {
            IsFromTheme = true;
            ThemeColorType = themeColorType;
            TintAndShade = tintAndShade;
        }

        public bool IsFromTheme { get; }
        public ThemeColorType ThemeColorType { get; }
        public double? TintAndShade { get; }
        public Telerik.Documents.Media.Color LocalValue { get; }
    }
}
