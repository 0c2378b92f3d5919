/*
 * Decodes base64 image text into an ImageSource for bindings. Plain base64 works too: with no
 * comma, IndexOf gives -1 and Substring(0) keeps the whole text.
 */
using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace DorveLor.Core.Converters
{
    public class ConverterBase64ImageSource : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var base64 = value as string;
            if (string.IsNullOrEmpty(base64))
                return null;

            // Photos may arrive as data URIs; only the part after the comma is the image.
            var bytes = System.Convert.FromBase64String(base64.Substring(base64.IndexOf(',') + 1));
            // The factory opens a new stream over the same decoded bytes each time the image is
            // loaded.
            return ImageSource.FromStream(() => new MemoryStream(bytes));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
