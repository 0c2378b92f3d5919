/*
 * Returns true when a WorkFlows value's byte equals the binding parameter parsed as a byte. For
 * example, parameter "2" matches a value whose byte is 2.
 */
using Repository;
using System;
using System.Globalization;

using Xamarin.Forms;

namespace DorveLor.Core.Converters
{
    public class ValueParamComparerConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed WorkFlows, and the parameter text must parse within 0–255.
            return ((byte)(WorkFlows)value).Equals(byte.Parse(parameter.ToString()));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
