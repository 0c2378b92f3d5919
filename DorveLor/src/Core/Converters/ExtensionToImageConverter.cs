/*
 * Picks an icon image name for a file path from its extension, for one-way bindings. A missing
 * path, a missing extension or an unknown extension all fall back to the generic files icon.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DorveLor.Core.Converters
{
    class ExtensionToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string path = value as string;

            if (string.IsNullOrEmpty(path))
                return "files_blue.png";

            // The extension is upper-cased and its dot removed, so "clip.mp4" gives "MP4" and the
            // video icon; a path with no extension gives an empty string, which goes to the
            // default.
            var contentType = System.IO.Path.GetExtension(path).ToUpper().Replace(".","");

            switch (contentType)
            {
                case "WAV": return "microphone_blue.png";
                case "MP4": return "video_blue.png";
                // Only JPG and PNG map to the image icon, so JPEG or GIF files get the generic
                // icon.
                case "JPG": case "PNG": return "image_blue.png";
                default: return "files_blue.png";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
