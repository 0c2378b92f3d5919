// Stands in for Xamarin.Essentials.Permissions: nothing on this machine is withheld from the app, so every permission is granted.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Essentials also has Denied, Disabled and Restricted, but this stub can only return Granted.
    /// </summary>
    public enum PermissionStatus { Unknown = 0, Granted = 3 }

    public static class Permissions
    {
        public class BasePlatformPermission
        {
            public virtual Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);
            public virtual Task<PermissionStatus> RequestAsync() => Task.FromResult(PermissionStatus.Granted);
        }

        public class Camera : BasePlatformPermission { }
        public class Microphone : BasePlatformPermission { }
        public class Photos : BasePlatformPermission { }
        public class StorageRead : BasePlatformPermission { }
        public class StorageWrite : BasePlatformPermission { }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePlatformPermission, new() =>
            new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePlatformPermission, new() =>
            new TPermission().RequestAsync();
    }
}
