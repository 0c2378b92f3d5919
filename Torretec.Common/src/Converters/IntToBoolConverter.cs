using System;
using System.Globalization;
using Xamarin.Forms;

namespace Torretec.Common.Converters
{
    /// <summary>
    /// Binds a yes/no value to a two-segment index: false is segment 0, true segment 1, and no
    /// value selects nothing (-1).
    /// </summary>
    public class IntToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool b)
                return b ? 1 : 0;
            if (value is int i)
                return i;
            return -1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int i && i >= 0)
                return i == 1;
            return null;
        }
    }
}
