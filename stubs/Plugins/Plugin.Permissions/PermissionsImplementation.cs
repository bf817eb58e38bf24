// Stand-in for Plugin.Permissions (PermissionsImplementation, the Android implementation behind CrossPermissions.Current).
// Each permission has one status (default Granted). A check returns it; a request answers at once with the status of
// each permission asked for, as if the user had answered the system dialog that way.
// OnRequestPermissionsResult takes the grant results as System.Array so that this project need not reference the
// Android stand-in (the app passes Android.Content.PM.Permission[]); the answers are already given, so it only returns.
// Test hook: CrossPermissions.SetStatus(permission, status) and CrossPermissions.Reset().
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public class PermissionsImplementation : IPermissions
    {
        private readonly Dictionary<Permission, PermissionStatus> _statuses = new Dictionary<Permission, PermissionStatus>();

        private PermissionsImplementation()
        {
        }

        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            return Task.FromResult(StatusOf(permission));
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            if (permissions == null)
            {
                throw new ArgumentNullException(nameof(permissions));
            }

            var results = permissions.Distinct().ToDictionary(p => p, StatusOf);
            return Task.FromResult(results);
        }

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Array grantResults)
        {
        }

        internal void SetStatus(Permission permission, PermissionStatus status)
        {
            lock (_statuses)
            {
                _statuses[permission] = status;
            }
        }

        internal void Reset()
        {
            lock (_statuses)
            {
                _statuses.Clear();
            }
        }

        private PermissionStatus StatusOf(Permission permission)
        {
            lock (_statuses)
            {
                return _statuses.TryGetValue(permission, out var status) ? status : PermissionStatus.Granted;
            }
        }
    }
}
