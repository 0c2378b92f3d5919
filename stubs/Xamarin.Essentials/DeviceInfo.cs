// Stands in for Xamarin.Essentials DeviceInfo and AppInfo: the Android head's platform, this machine's OS version, the entry assembly's version.
using System;
using System.Reflection;

namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string _name;

        DevicePlatform(string name) { _name = name; }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => _name == other._name;
        public override bool Equals(object obj) => obj is DevicePlatform p && Equals(p);
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public override string ToString() => _name ?? string.Empty;
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        // The app runs through its Android head here.
        public static DevicePlatform Platform => DevicePlatform.Android;

        public static Version Version => Environment.OSVersion.Version;
    }

    public static class AppInfo
    {
        static Version EntryVersion => Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0, 0, 0);

        // Display version ("1.2.3") and build number (the version's fourth part, a whole number like Android's version code).
        public static string VersionString => EntryVersion.ToString(3);

        public static string BuildString => Math.Max(EntryVersion.Revision, 0).ToString();
    }
}
