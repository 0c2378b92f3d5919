using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace DorveLor.Core.Converters
{
    public class FirstValidationErrorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The first message of a ValidatableObject's Errors list, or null when there is none.
            return (value as IEnumerable<string>)?.FirstOrDefault();
        }

        // A control whose message binds two-way (TogglePasswordEntry.ValidationMessage) leaves the errors as they are.
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
