// Stand-in for Mono.Android (Android.Content.Context): what activities, fragments, services and the application
// ask their context for. Resources, assets, preferences and system services come from the stand-in device
// (Android.App.Device); StartActivity hands the intent to it. A context belongs to the main thread of the launch
// that created it (Looper): its lifecycle calls, taps and posts go there, and are dropped once that app has stopped.
using System;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Hardware;
using Android.Runtime;
using Android.Views;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string SensorService = "sensor";
        public const string WindowService = "window";
        public const string LayoutInflaterService = "layout_inflater";

        private LayoutInflater _layoutInflater;
        private Resources _resources;

        internal MainLooper Looper { get; } = Device.Looper;

        protected Context()
        {
        }

        protected Context(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public virtual Context ApplicationContext => (Context)Application.Context ?? this;

        public virtual AssetManager Assets => Device.Assets;

        public virtual ContentResolver ContentResolver => Device.ContentResolver;

        public virtual PackageManager PackageManager => Device.PackageManager;

        public virtual string PackageName => Device.PackageName;

        public virtual Resources Resources => _resources ??= new Resources(this);

        public virtual Resources.Theme Theme => Resources.NewTheme();

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return Device.GetSharedPreferences(name);
        }

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case SensorService:
                    return Device.SensorManager;
                case NotificationService:
                    return Device.NotificationManager;
                case WindowService:
                    return (Java.Lang.Object)Device.WindowManager;
                case LayoutInflaterService:
                    return _layoutInflater ??= new LayoutInflater(this);
                default:
                    return null;
            }
        }

        public string GetString(int resId) => Resources.GetString(resId);

        public virtual void StartActivity(Intent intent)
        {
            Device.StartActivity(this, intent, -1);
        }

        public virtual void OnLowMemory()
        {
        }
    }

    public abstract class ContextWrapper : Context
    {
        protected ContextWrapper()
        {
        }

        protected ContextWrapper(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }
    }

    public enum FileCreationMode
    {
        Private = 0,
        WorldReadable = 1,
        WorldWriteable = 2,
        Append = 32768,
    }
}
