// Stands in for Plugin.Permissions 5 (its enum-based API; not served here): the phone's runtime
// permissions, which the stand-in phone has granted. Only the members the app calls.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Unknown,
        Camera,
        Storage
    }

    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        static readonly GrantedPermissions current = new GrantedPermissions();

        public static IPermissions Current => current;

        class GrantedPermissions : IPermissions
        {
            /// <summary>
            /// Never asks and never gives Denied or any other status, unlike Plugin.Permissions,
            /// which checks the platform and shows the system prompt when permissions are
            /// requested.
            /// </summary>
            public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) =>
                Task.FromResult(PermissionStatus.Granted);

            public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
            {
                var results = new Dictionary<Permission, PermissionStatus>();
                foreach (var permission in permissions)
                    results[permission] = PermissionStatus.Granted;
                return Task.FromResult(results);
            }
        }
    }
}
