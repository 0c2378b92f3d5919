/*
 * Maps the app's own EasingType values onto the matching Xamarin.Forms Easing instances, one to
 * one by name, so animation settings can be stored as an enum and resolved only when an animation
 * runs.
 */
using Torretec.Common.Animations.Base;
using Xamarin.Forms;

namespace Torretec.Common.Helpers
{
    public static class EasingHelper
    {
        /// <summary>
        /// Any value without a case here, such as an integer cast to EasingType, falls through to
        /// default and yields null, so callers must handle a null easing before passing it on.
        /// </summary>
        public static Easing GetEasing(EasingType type)
        {
            switch (type)
            {
                case EasingType.BounceIn:
                    return Easing.BounceIn;
                case EasingType.BounceOut:
                    return Easing.BounceOut;
                case EasingType.CubicIn:
                    return Easing.CubicIn;
                case EasingType.CubicInOut:
                    return Easing.CubicInOut;
                case EasingType.CubicOut:
                    return Easing.CubicOut;
                case EasingType.Linear:
                    return Easing.Linear;
                case EasingType.SinIn:
                    return Easing.SinIn;
                case EasingType.SinInOut:
                    return Easing.SinInOut;
                case EasingType.SinOut:
                    return Easing.SinOut;
                case EasingType.SpringIn:
                    return Easing.SpringIn;
                case EasingType.SpringOut:
                    return Easing.SpringOut;
                default:
                   return null;
            }
        }
    }
}
