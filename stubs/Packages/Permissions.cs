// Stand-in for Plugin.Permissions: the host has no permission prompts, so every permission is
// granted.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
    }

    public class PermissionsImplementation
    {
        /// <summary>
        /// Always Granted here; the plugin returns the device's real status, which may be denied.
        /// </summary>
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) =>
            Task.FromResult(PermissionStatus.Granted);

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions) =>
            Task.FromResult(permissions.Distinct().ToDictionary(p => p, p => PermissionStatus.Granted));
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Location
    }

    public enum PermissionStatus
    {
        Granted
    }
}
