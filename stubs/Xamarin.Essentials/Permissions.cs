// Stand-in for Xamarin.Essentials Permissions: a permission is granted unless its class name is in
// Aparelho.PermissoesNegadas (the user refused it).
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown = 0,
        Denied = 1,
        Disabled = 2,
        Granted = 3,
        Restricted = 4
    }

    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().RequestAsync();

        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();
            public abstract Task<PermissionStatus> RequestAsync();
        }

        public class BasePlatformPermission : BasePermission
        {
            /// <summary>The Android permissions behind this one (overridden by the Android head).</summary>
            public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions => new (string, bool)[0];

            public override Task<PermissionStatus> CheckStatusAsync()
                => Task.FromResult(Aparelho.PermissoesNegadas.Contains(GetType().Name) ? PermissionStatus.Denied : PermissionStatus.Granted);

            /// <summary>
            /// No prompt is shown and the status never changes; in Xamarin.Essentials, RequestAsync
            /// asks the user and returns their answer.
            /// </summary>
            public override Task<PermissionStatus> RequestAsync() => CheckStatusAsync();
        }

        public class LocationWhenInUse : BasePlatformPermission { }

        public class StorageRead : BasePlatformPermission { }

        public class StorageWrite : BasePlatformPermission { }
    }
}
