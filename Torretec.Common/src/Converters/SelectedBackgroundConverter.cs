using System;
using System.Globalization;
using Xamarin.Forms;

namespace Torretec.Common.Converters
{
    /// <summary>
    /// Colours a selected item with the accent colour and leaves others transparent.
    /// </summary>
    public class SelectedBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool selected && selected ? Color.Accent : Color.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
