/*
 * Gives true when the bound value is not null and false when it is null. It converts one way only,
 * because ConvertBack throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DorveLor.Core.Converters
{
    public class IsObjectNullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
