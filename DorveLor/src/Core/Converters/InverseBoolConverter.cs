/*
 * Negates booleans for bindings in both directions; any value that is not a bool counts as false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DorveLor.Core.Converters
{
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null counts as false, so it converts to true.
            return !(value is bool b && b);
        }

        /// <summary>
        /// Uses the same rule back, so a two-way binding round-trips.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
