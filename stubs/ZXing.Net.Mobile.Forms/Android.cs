// Stand-in for ZXing.Net.Mobile's Android start-up calls: the scanner needs no camera set-up or permission answer on this machine.
namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        public static void Init() { }
    }
}

namespace ZXing.Net.Mobile.Android
{
    public static class PermissionsHandler
    {
        public static void OnRequestPermissionsResult<TPermission>(int requestCode, string[] permissions, TPermission[] grantResults) { }
    }
}

namespace ZXing.Net.Mobile
{
    internal static class NamespaceHolder { }
}
