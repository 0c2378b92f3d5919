// Stand-in for Rg.Plugins.Popup's ScaleAnimation: the animation settings the popups' XAML sets (no animation is drawn here).
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Enums;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://rotorgames.com", "Rg.Plugins.Popup.Animations")]

namespace Rg.Plugins.Popup.Animations
{
    public class ScaleAnimation : IPopupAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; } = 0.8;
        public double ScaleOut { get; set; } = 0.8;
        public uint DurationIn { get; set; } = 200;
        public uint DurationOut { get; set; } = 200;
        [TypeConverter(typeof(Converters.TypeConverters.EasingTypeConverter))]
        public Easing EasingIn { get; set; } = Easing.Linear;
        [TypeConverter(typeof(Converters.TypeConverters.EasingTypeConverter))]
        public Easing EasingOut { get; set; } = Easing.Linear;
        public bool HasBackgroundAnimation { get; set; } = true;
    }
}
