// Stand-in for ButtonCircle.FormsPlugin.Abstractions.CircleButton: a Forms Button carrying an icon name from an icon font.
using ButtonCircle.FormsPlugin.Abstractions.Enums;
using Xamarin.Forms;

namespace ButtonCircle.FormsPlugin.Abstractions
{
    /// <summary>
    /// Icon and FontIcon are only stored here; nothing draws the glyph or makes the button round,
    /// as the plug-in's own renderer does on a device.
    /// </summary>
    public class CircleButton : Button
    {
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(string), typeof(CircleButton));
        public static readonly BindableProperty FontIconProperty = BindableProperty.Create(nameof(FontIcon), typeof(Fonts), typeof(CircleButton), Fonts.FontAwesome);
        public static readonly BindableProperty BorderThicknessProperty = BindableProperty.Create(nameof(BorderThickness), typeof(int), typeof(CircleButton), 0);

        public string Icon { get => (string)GetValue(IconProperty); set => SetValue(IconProperty, value); }
        public Fonts FontIcon { get => (Fonts)GetValue(FontIconProperty); set => SetValue(FontIconProperty, value); }
        public int BorderThickness { get => (int)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
    }
}

namespace ButtonCircle.FormsPlugin.Abstractions.Enums
{
    public enum Fonts
    {
        FontAwesome,
        Material
    }
}
