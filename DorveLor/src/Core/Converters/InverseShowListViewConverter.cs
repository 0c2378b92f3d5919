using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace DorveLor.Core.Converters
{
    public class InverseShowListViewConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // True when the list is missing or empty, so an empty-state view can show.
            return !(value is IEnumerable items && items.GetEnumerator().MoveNext());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
