/*
 * Stands in for the Plugin.Permissions package (CrossPermissions). A desktop asks no one: every
 * permission is Granted, a request answers Granted for each permission asked, and no rationale is
 * shown.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    /// <summary>
    /// Holds three permissions, unlike Plugin.Permissions, whose enum starts with Unknown and has
    /// many more, so the numeric values differ.
    /// </summary>
    public enum Permission
    {
        Camera,
        Microphone,
        Storage
    }

    /// <summary>
    /// Lacks the library's Disabled and Restricted statuses.
    /// </summary>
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
    }

    class PermissionsImplementation : IPermissions
    {
        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            return Task.FromResult(PermissionStatus.Granted);
        }

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission)
        {
            return Task.FromResult(false);
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
                results[permission] = PermissionStatus.Granted;
            return Task.FromResult(results);
        }
    }
}
