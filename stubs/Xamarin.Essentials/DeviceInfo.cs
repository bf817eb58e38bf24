// Stand-in for Xamarin.Essentials (DeviceInfo): what the app reads about the device.
// Test hook: every value is settable; the defaults describe an Android phone.
namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        public static DevicePlatform Platform { get; set; } = DevicePlatform.Android;

        public static string Model { get; set; } = "Pixel 3a";

        public static string Manufacturer { get; set; } = "Google";

        public static string Name { get; set; } = "Pixel 3a";

        public static string VersionString { get; set; } = "9";
    }
}
