// Stand-in for ZXing.Net.Mobile (ZXing.Net.Mobile.Android.PermissionsHandler): the camera permission the scanner
// needs, answered by the stand-in device (Android.App.Device.DeniedPermissions).
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace ZXing.Net.Mobile.Android
{
    public static class PermissionsHandler
    {
        public static bool NeedsPermissionRequest(Context context)
        {
            return !Device.IsPermissionGranted(global::Android.Manifest.Permission.Camera);
        }

        public static Task<bool> RequestPermissionsAsync(Activity activity)
        {
            return Task.FromResult(Device.IsPermissionGranted(global::Android.Manifest.Permission.Camera));
        }

        /// <summary>
        /// Empty here; ZXing.Net.Mobile uses these results to finish its pending permission
        /// request.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}
