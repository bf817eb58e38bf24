// Stand-in for Mono.Android (Android.Content.PM): package info read from the app's embedded AndroidManifest.xml,
// permission results, launch modes and screen orientations used in [Activity].
namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        User = 2,
        Behind = 3,
        Sensor = 4,
        Nosensor = 5,
        SensorLandscape = 6,
        SensorPortrait = 7,
        FullSensor = 10,
    }

    [System.Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        KeyboardHidden = 0x20,
        ScreenSize = 0x400,
    }

    [System.Flags]
    public enum PackageInfoFlags
    {
        Activities = 1,
        MetaData = 128,
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }

        public string VersionName { get; set; }

        public int VersionCode { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// Knows only the app's own package and ignores flags, so no activities or meta-data come
        /// back; Android answers any installed package as the flags ask.
        /// </summary>
        public virtual PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != Android.App.Device.PackageName)
            {
                throw new NameNotFoundException(packageName);
            }

            return new PackageInfo
            {
                PackageName = packageName,
                VersionName = Android.App.Device.VersionName,
                VersionCode = Android.App.Device.VersionCode,
            };
        }

        public class NameNotFoundException : System.Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }
}
