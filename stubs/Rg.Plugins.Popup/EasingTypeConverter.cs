// Stand-in for Rg.Plugins.Popup's easing converter: XAML easing names (SinOut, SinIn ...) to Xamarin.Forms.Easing.
using System;
using System.Reflection;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Converters.TypeConverters
{
    public class EasingTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var field = typeof(Easing).GetField(value?.Trim() ?? "", BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            return field?.GetValue(null) ?? throw new InvalidOperationException($"Cannot convert \"{value}\" into {typeof(Easing)}");
        }
    }
}
