/*
 * Converts between density-independent units and pixels by multiplying or dividing by the given
 * screen density.
 */
namespace Torretec.Common.Helpers
{
    public static class ConvertDpPxHelper
    {
        public static double PxFromDp(double dp, double density)
        {
            return dp * density;
        }


        public static double DpFromPx(double px, double density)
        {
            return px/density;
        }


    }
}
