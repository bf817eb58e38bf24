// Stand-in for Plugin.Permissions (Plugin.Permissions.Abstractions.Permission and PermissionStatus): the runtime
// permissions the app asks for and their possible states.
namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Camera,
        Location,
        Photos,
        Storage,
    }

    public enum PermissionStatus
    {
        Denied,
        Granted,
        Unknown,
    }
}
