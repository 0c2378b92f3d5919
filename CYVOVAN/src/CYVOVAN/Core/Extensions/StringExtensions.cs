using System.Text.RegularExpressions;

namespace CYVOVAN.Core.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// True for null and "".
        /// </summary>
        public static bool IsEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        /// <summary>
        /// The text without its markup tags; "&lt;b&gt;Pain&lt;/b&gt;" gives "Pain".
        /// </summary>
        public static string RemoveTags(this string s)
        {
            return s == null ? null : Regex.Replace(s, "<[^>]*>", "");
        }
    }
}
