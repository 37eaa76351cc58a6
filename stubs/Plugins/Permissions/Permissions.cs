/*
 * Stands in for the Plugin.Permissions package (CrossPermissions). A desktop asks no one: every
 * permission is Granted unless the host sets another status with CrossPermissions.SetStatus;
 * a request answers the status held for each permission asked, and no rationale is shown.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Camera,
        Microphone,
        Storage
    }

    public enum PermissionStatus
    {
        Denied,
        Granted,
        Unknown
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        static readonly PermissionsImplementation current = new PermissionsImplementation();

        public static IPermissions Current => current;

        /// <summary>
        /// Host hook: the status answered for a permission from now on (default Granted).
        /// </summary>
        public static void SetStatus(Permission permission, PermissionStatus status)
        {
            current.Statuses[permission] = status;
        }
    }

    class PermissionsImplementation : IPermissions
    {
        internal readonly ConcurrentDictionary<Permission, PermissionStatus> Statuses = new ConcurrentDictionary<Permission, PermissionStatus>();

        PermissionStatus StatusOf(Permission permission)
        {
            return Statuses.TryGetValue(permission, out var status) ? status : PermissionStatus.Granted;
        }

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            return Task.FromResult(StatusOf(permission));
        }

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission)
        {
            return Task.FromResult(false);
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
                results[permission] = StatusOf(permission);
            return Task.FromResult(results);
        }
    }
}
