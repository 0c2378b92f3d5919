using System;
using System.Globalization;
using Xamarin.Forms;

namespace Torretec.Common.Converters
{
    /// <summary>
    /// True when the value is a non-empty text (for example a validation message to show).
    /// </summary>
    public class InverseNullOrEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrEmpty(value?.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
