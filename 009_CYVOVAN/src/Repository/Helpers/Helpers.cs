using CYVOVAN.Core.Models.Mobile;
using SQLite;
using System;
using System.Threading.Tasks;
using Torretec.Interfaces;

namespace Repository.Helpers
{
    public static class Helpers
    {
        /// <summary>
        /// Turns escaped line breaks ("\r\n", "\n" written as text) into real ones.
        /// </summary>
        public static string ConvertEscapeToLineBreaks(string text)
        {
            return text?.Replace("\\r\\n", "\r\n").Replace("\\n", "\n");
        }

        /// <summary>
        /// The scheme and authority of a url ("https://host:port"); the text itself when it is not an
        /// absolute url.
        /// </summary>
        public static string GetBaseUrl(string url)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
                return uri.GetLeftPart(UriPartial.Authority);
            return url ?? "";
        }
    }
}
