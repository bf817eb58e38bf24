// Stand-in for Mono.Android (Android.Provider, Android.Media, Android.Manifest): content URIs, settings actions and
// permission names as constants; the device has no documents or media store.
namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionSettings = "android.settings.SETTINGS";
    }

    public static class DocumentsContract
    {
        public static bool IsDocumentUri(Android.Content.Context context, Android.Net.Uri uri)
        {
            // Only the scheme and path text are checked and the context is ignored; Android also
            // requires the authority to be a registered documents provider.
            return uri != null && uri.Scheme == "content" && uri.Path != null && uri.Path.Contains("/document/");
        }

        public static string GetDocumentId(Android.Net.Uri documentUri)
        {
            var path = documentUri.Path;
            var start = path.IndexOf("/document/", System.StringComparison.Ordinal);
            return start < 0 ? throw new System.ArgumentException("Invalid URI: " + documentUri) : System.Uri.UnescapeDataString(path.Substring(start + "/document/".Length));
        }
    }

    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";

        public static class Images
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/images/media");

                public static class InterfaceConsts
                {
                    public const string Id = "_id";
                    public const string Data = "_data";
                }
            }
        }

        public static class Video
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/video/media");
            }
        }

        public static class Audio
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/audio/media");
            }
        }
    }
}

namespace Android.Media
{
    public enum RingtoneType
    {
        Ringtone = 1,
        Notification = 2,
        Alarm = 4,
    }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type)
        {
            // The path comes from the enum name, giving ringtone_sound and alarm_sound here, where
            // Android's defaults end in ringtone and alarm_alert.
            return Android.Net.Uri.Parse("content://settings/system/" + type.ToString().ToLowerInvariant() + "_sound");
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string UseFingerprint = "android.permission.USE_FINGERPRINT";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}
