/*
 * Turns a flag into a left margin so that child items are indented under their parent. It works
 * one way only, because ConvertBack throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DorveLor.Core.Converters
{
    public class ChildItemMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null gives a zero Thickness rather than null, so the bound margin always receives a
            // Thickness.
            if (value == null)
                return new Thickness(0);

            // True indents by 50 on the left; false and other types get no indent.
            if (value is bool boolValue && boolValue)
            {
                return new Thickness(50, 0, 0, 0);
            }
            else
            {
                return new Thickness(0);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
