// Stand-in for Plugin.Permissions (CrossPermissions): the permissions instance (PermissionsImplementation.Current).
// Test hook: SetStatus(permission, status) sets what checks and requests return for a permission (default Granted);
// Reset() puts every permission back to Granted.
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current => PermissionsImplementation.Current;

        public static void SetStatus(Permission permission, PermissionStatus status)
        {
            PermissionsImplementation.Current.SetStatus(permission, status);
        }

        public static void Reset()
        {
            PermissionsImplementation.Current.Reset();
        }
    }
}
