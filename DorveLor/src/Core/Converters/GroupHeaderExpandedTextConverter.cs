/*
 * Picks the arrow glyph for a group header: a down arrow when the group is expanded, a right arrow
 * otherwise.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DorveLor.Core.Converters
{
    public class GroupHeaderExpandedTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool isExpanded)
            {
                if (isExpanded)
                {
                    return "▾";
                }
            }

            // False, null and any value that is not a bool all show the collapsed arrow.
            return "▸";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
