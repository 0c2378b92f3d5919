/*
 * Turns a tree level into a left indent for bindings. An int level yields (level-1)*10 and
 * anything else yields 8.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace DorveLor.Core.Converters
{
    public class LevelToMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is null)
                return new Thickness(8, 0, 0, 0);

            if (value is int)
            {
                var level = (int)value;
                // Level 1 gives 0, level 3 gives 20, and level 0 gives -10.
                return new Thickness((level-1) * 10, 0, 0, 0);
            }

           return new Thickness(8, 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported.
            throw new NotImplementedException();
        }
    }
}
