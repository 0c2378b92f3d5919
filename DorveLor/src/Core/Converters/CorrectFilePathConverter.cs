using FreshTinyIoC;
using System;
using System.Globalization;
using System.IO;
using Torretec.Interfaces;
using Xamarin.Forms;

namespace DorveLor.Core.Converters
{
    public class CorrectFilePathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var path = value as string;
            if (string.IsNullOrEmpty(path))
                return null;

            if (Uri.TryCreate(path, UriKind.Absolute, out var uri) && uri.Scheme.StartsWith("http"))
                return ImageSource.FromUri(uri);

            // A stored path names the app folder of the install that saved it; the device helper
            // maps it to where the file is now. A bare name such as "person" is a bundled image.
            if (Path.IsPathRooted(path))
                path = FreshTinyIoCContainer.Current.Resolve<IMobileHelper>().GetCorrectPathForFile(path);

            return ImageSource.FromFile(path);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
