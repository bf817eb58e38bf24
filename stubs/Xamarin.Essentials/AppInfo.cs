// Stand-in for Xamarin.Essentials (AppInfo): the app's version name and build number.
// Test hook: both are settable.
namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static string VersionString { get; set; } = "1.0";

        public static string BuildString { get; set; } = "1";
    }
}
