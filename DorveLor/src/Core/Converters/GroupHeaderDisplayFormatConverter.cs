/*
 * Formats the header of a Telerik list view group as a date when the group key is a DateTime, and
 * leaves the header empty for any other key.
 */
using System;
using System.Globalization;
using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;

namespace DorveLor.Core.Converters
{
    public class GroupHeaderDisplayFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                var groupContext = value as GroupHeaderContext;
                if (groupContext != null)
                {
                    object key = groupContext.Key;
                    if (key is DateTime)
                    {
                        var keyDT = (DateTime)key;
                        // Gives the day with a leading zero, the short month name and a four-digit
                        // year; the month name follows the current culture, not the culture
                        // argument.
                        return keyDT.ToString("dd MMM yyyy");
                    }
                }
            }

            // A null value, a value that is not a GroupHeaderContext, or a key that is not a
            // DateTime all give an empty string.
            return "";
            
            
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
