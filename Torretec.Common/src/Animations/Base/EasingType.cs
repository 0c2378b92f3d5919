/*
 * Names the easing curves an animation can choose, from bounce, cubic and sine to spring and
 * linear.
 */
using Xamarin.Forms;

namespace Torretec.Common.Animations.Base
{
    public enum EasingType
    {
        BounceIn,
        BounceOut,
        CubicIn,
        CubicInOut,
        CubicOut,
        Linear,
        SinIn,
        SinInOut,
        SinOut,
        SpringIn,
        SpringOut
    }
}
