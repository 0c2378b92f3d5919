// Stands in for Xamarin.Essentials.Platform (Android entry points) and FeatureNotSupportedException.
using System;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        // Android passes its activity and saved state; nothing here depends on them.
        public static void Init(object activity, object bundle) { }

        // Permissions are granted at once here, so no request is ever waiting for this result.
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, object grantResults) { }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException() { }
        public FeatureNotSupportedException(string message) : base(message) { }
    }
}
