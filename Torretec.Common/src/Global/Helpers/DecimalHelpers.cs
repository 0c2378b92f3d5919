using System.Globalization;

namespace Torretec.Common.Global.Helpers
{
    public static class DecimalHelpers
    {
        /// <summary>
        /// The number without trailing zeros: 2.0 gives "2", 2.50 gives "2.5".
        /// </summary>
        public static string ToFriendlyString(double value)
        {
            return value.ToString("0.############", CultureInfo.InvariantCulture);
        }
    }
}
