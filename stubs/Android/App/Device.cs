// Stand-in only (no such type in Mono.Android): Device plays the Android system for the app. It launches the
// application, keeps the activity back stack and runs the activity lifecycle, and records what the user would see
// outside the app's own views.
// Lifecycle work (start, finish, back) runs like on Android's main looper: a call made while the device is already
// running a lifecycle step (e.g. StartActivity inside OnCreate) is queued and runs right after that step; a call
// from another thread waits until the device is idle and then runs to completion before returning.
// Test hooks: Launch, Back, Reset, PushSensorEvent, DeniedPermissions, and the recorded Toasts, Dialogs,
// ExternalIntents, Notifications and MissedViewIds (ids that FindViewById looked up and found no view for).
// Reset also restores the other device test hooks (Build.VERSION.SdkInt,
// FingerprintManagerCompat.HardwareDetected/FingerprintsEnrolled).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Hardware;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public static class Device
    {
        private static readonly object Sync = new object();
        private static readonly Queue<Action> Pending = new Queue<Action>();
        private static readonly List<Activity> Stack = new List<Activity>();
        private static readonly List<string> ToastList = new List<string>();
        private static readonly List<AlertDialog> DialogList = new List<AlertDialog>();
        private static readonly List<Intent> ExternalIntentList = new List<Intent>();
        private static readonly List<Notification> NotificationList = new List<Notification>();
        private static readonly List<int> MissedViewIdList = new List<int>();
        private static readonly Dictionary<string, ISharedPreferences> Preferences = new Dictionary<string, ISharedPreferences>();
        private static bool _running;

        public static event Action<Activity> ActivityCreated;

        public static Application Application { get; private set; }

        // The assembly whose Resource class and embedded layouts the device inflates from.
        public static Assembly AppAssembly { get; private set; }

        public static string PackageName { get; private set; } = "com.renroren.app";

        public static string VersionName { get; private set; } = "1.0";

        public static int VersionCode { get; private set; } = 1;

        public static Activity CurrentActivity
        {
            get
            {
                lock (Sync)
                {
                    return Stack.LastOrDefault();
                }
            }
        }

        public static IReadOnlyList<Activity> Activities
        {
            get
            {
                lock (Sync)
                {
                    return Stack.ToArray();
                }
            }
        }

        public static IReadOnlyList<string> Toasts => Snapshot(ToastList);

        public static IReadOnlyList<AlertDialog> Dialogs => Snapshot(DialogList);

        public static IReadOnlyList<Intent> ExternalIntents => Snapshot(ExternalIntentList);

        public static IReadOnlyList<Notification> Notifications => Snapshot(NotificationList);

        public static IReadOnlyList<int> MissedViewIds => Snapshot(MissedViewIdList);

        // Test hook: permissions the user refuses (e.g. Manifest.Permission.Camera); everything else is granted.
        public static ISet<string> DeniedPermissions { get; } = new HashSet<string>();

        internal static SensorManager SensorManager { get; private set; } = new SensorManager();

        internal static NotificationManager NotificationManager { get; } = new NotificationManager();

        internal static IWindowManager WindowManager { get; } = new WindowManagerImpl();

        internal static AssetManager Assets { get; } = new AssetManager();

        internal static ContentResolver ContentResolver { get; } = new ContentResolver();

        internal static PackageManager PackageManager { get; } = new PackageManager();

        // Creates the [Application] class of the app, runs its OnCreate and starts the MainLauncher activity.
        public static Application Launch(Assembly app)
        {
            if (app == null)
            {
                throw new ArgumentNullException(nameof(app));
            }

            var types = app.GetTypes();
            var applicationType = types.FirstOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null && typeof(Application).IsAssignableFrom(t))
                ?? throw new InvalidOperationException($"{app.GetName().Name} has no class marked [Application].");
            var launcherType = types.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true && typeof(Activity).IsAssignableFrom(t))
                ?? throw new InvalidOperationException($"{app.GetName().Name} has no activity with [Activity(MainLauncher = true)].");

            lock (Sync)
            {
                if (Application != null)
                {
                    throw new InvalidOperationException("The device is already running an application; call Device.Reset() first.");
                }

                AppAssembly = app;
                ReadManifest(app);
                var application = (Application)Activator.CreateInstance(applicationType, nonPublic: true);
                Application = application;
                Android.App.Application.Context = application;
                Run(() => application.OnCreate());

                var intent = new Intent(application, launcherType);
                intent.SetAction(Intent.ActionMain);
                intent.AddCategory(Intent.CategoryLauncher);
                intent.AddFlags(ActivityFlags.NewTask);
                StartActivity(application, intent, -1);
                return application;
            }
        }

        // Presses the back button: OnBackPressed of the top activity.
        public static void Back()
        {
            Run(() => Stack.LastOrDefault()?.OnBackPressed());
        }

        // Destroys every activity, forgets the application and everything recorded; with clearData false the app's
        // shared preferences stay, as when Android kills the process and the app is started again.
        public static void Reset(bool clearData = true)
        {
            lock (Sync)
            {
                Pending.Clear();
                for (var i = Stack.Count - 1; i >= 0; i--)
                {
                    var activity = Stack[i];
                    Quietly(() =>
                    {
                        if (activity.State == ActivityState.Resumed)
                        {
                            activity.PerformPause();
                        }

                        if (activity.State == ActivityState.Started)
                        {
                            activity.PerformStop();
                        }

                        activity.PerformDestroy();
                    });
                }

                Stack.Clear();
                var application = Application;
                if (application != null)
                {
                    Quietly(application.OnTerminate);
                }

                Application = null;
                Clear(ToastList);
                Clear(DialogList);
                Clear(ExternalIntentList);
                Clear(NotificationList);
                Clear(MissedViewIdList);
                lock (Preferences)
                {
                    if (clearData)
                    {
                        Preferences.Clear();
                    }
                }

                lock (DeniedPermissions)
                {
                    DeniedPermissions.Clear();
                }

                SensorManager = new SensorManager();
                Build.VERSION.SdkInt = BuildVersionCodes.P;
                Android.Support.V4.Hardware.Fingerprint.FingerprintManagerCompat.ResetDevice();
                _running = false;
            }
        }

        // Test hook: the device's sensor of this type reports the values to every registered listener.
        public static void PushSensorEvent(SensorType type, params float[] values)
        {
            Run(() => SensorManager.Deliver(type, values));
        }

        public static bool IsPermissionGranted(string permission)
        {
            lock (DeniedPermissions)
            {
                return !DeniedPermissions.Contains(permission);
            }
        }

        internal static void StartActivity(Context from, Intent intent, int requestCode)
        {
            if (intent == null)
            {
                throw new ArgumentNullException(nameof(intent));
            }

            Run(() => DoStartActivity(from, intent));
        }

        internal static void FinishActivity(Activity activity)
        {
            Run(() => DoFinish(activity));
        }

        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Run(() =>
            {
                var results = permissions.Select(p => IsPermissionGranted(p) ? Permission.Granted : Permission.Denied).ToArray();
                activity.PerformRequestPermissionsResult(requestCode, permissions, results);
            });
        }

        internal static void RecordToast(string text) => Record(ToastList, text);

        internal static void RecordDialog(AlertDialog dialog) => Record(DialogList, dialog);

        internal static void RecordNotification(Notification notification) => Record(NotificationList, notification);

        internal static void RecordMissedView(int id) => Record(MissedViewIdList, id);

        internal static ISharedPreferences GetSharedPreferences(string name)
        {
            lock (Preferences)
            {
                name ??= string.Empty;
                if (!Preferences.TryGetValue(name, out var preferences))
                {
                    preferences = new MemorySharedPreferences();
                    Preferences[name] = preferences;
                }

                return preferences;
            }
        }

        // Runs lifecycle work as the main looper would (see the header).
        internal static void Run(Action work)
        {
            lock (Sync)
            {
                Pending.Enqueue(work);
                if (_running)
                {
                    return;
                }

                _running = true;
                try
                {
                    while (Pending.Count > 0)
                    {
                        Pending.Dequeue()();
                    }
                }
                catch
                {
                    Pending.Clear();
                    throw;
                }
                finally
                {
                    _running = false;
                }
            }
        }

        // Runs work at once on the calling thread, holding the device like a lifecycle step: inside a lifecycle step
        // it runs inline; from another thread it waits until the device is idle. Work queued meanwhile runs after.
        internal static void RunNow(Action work)
        {
            lock (Sync)
            {
                if (_running)
                {
                    work();
                    return;
                }

                _running = true;
                try
                {
                    work();
                    while (Pending.Count > 0)
                    {
                        Pending.Dequeue()();
                    }
                }
                catch
                {
                    Pending.Clear();
                    throw;
                }
                finally
                {
                    _running = false;
                }
            }
        }

        private static void DoStartActivity(Context from, Intent intent)
        {
            var type = intent.ComponentType;
            if (type == null || !typeof(Activity).IsAssignableFrom(type))
            {
                Record(ExternalIntentList, intent);
                return;
            }

            var attribute = type.GetCustomAttribute<ActivityAttribute>();
            var launchMode = attribute?.LaunchMode ?? LaunchMode.Multiple;
            var flags = intent.Flags;
            var previous = Stack.LastOrDefault();
            var toFinish = new List<Activity>();
            Activity reuse = null;

            if (flags.HasFlag(ActivityFlags.ClearTask) && flags.HasFlag(ActivityFlags.NewTask))
            {
                toFinish.AddRange(Stack);
            }
            else if (flags.HasFlag(ActivityFlags.ClearTop) || launchMode == LaunchMode.SingleTask)
            {
                var existing = Stack.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
                if (existing != null)
                {
                    toFinish.AddRange(Stack.Skip(Stack.IndexOf(existing) + 1));
                    if (launchMode != LaunchMode.Multiple || flags.HasFlag(ActivityFlags.SingleTop))
                    {
                        reuse = existing;
                    }
                    else
                    {
                        toFinish.Add(existing);
                    }
                }
            }
            else if ((launchMode == LaunchMode.SingleTop || flags.HasFlag(ActivityFlags.SingleTop))
                && previous != null && previous.GetType() == type && !previous.IsFinishing)
            {
                reuse = previous;
            }

            if (previous != null && previous.State == ActivityState.Resumed)
            {
                previous.PerformPause();
            }

            if (reuse != null)
            {
                foreach (var activity in toFinish)
                {
                    Destroy(activity);
                }

                if (reuse.State == ActivityState.Stopped)
                {
                    reuse.PerformStart(true);
                }

                reuse.PerformNewIntent(intent);
                reuse.PerformResume();
                return;
            }

            var created = (Activity)Activator.CreateInstance(type, nonPublic: true);
            created.Intent = intent;
            created.LaunchedFrom = from as Activity;
            Stack.Add(created);
            created.PerformCreate(null);
            ActivityCreated?.Invoke(created);

            if (created.IsFinishing)
            {
                Stack.Remove(created);
                created.PerformDestroy();
                ResumeTop();
                return;
            }

            created.PerformStart(false);
            created.PerformResume();

            foreach (var activity in toFinish)
            {
                Destroy(activity);
            }

            if (previous != null && !toFinish.Contains(previous) && Stack.Contains(previous))
            {
                var noHistory = previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true
                    || (previous.Intent != null && previous.Intent.Flags.HasFlag(ActivityFlags.NoHistory));
                if (noHistory)
                {
                    previous.IsFinishing = true;
                    Destroy(previous);
                }
                else if (previous.State == ActivityState.Started)
                {
                    previous.PerformStop();
                }
            }
        }

        private static void DoFinish(Activity activity)
        {
            if (!Stack.Contains(activity))
            {
                return;
            }

            var wasTop = Stack.LastOrDefault() == activity;
            if (activity.State == ActivityState.Resumed)
            {
                activity.PerformPause();
            }

            Stack.Remove(activity);
            if (wasTop)
            {
                ResumeTop();
            }

            if (activity.State == ActivityState.Started)
            {
                activity.PerformStop();
            }

            if (activity.State != ActivityState.Destroyed)
            {
                activity.PerformDestroy();
            }
        }

        private static void Destroy(Activity activity)
        {
            activity.IsFinishing = true;
            Stack.Remove(activity);
            if (activity.State == ActivityState.Resumed)
            {
                activity.PerformPause();
            }

            if (activity.State == ActivityState.Started)
            {
                activity.PerformStop();
            }

            if (activity.State != ActivityState.Destroyed)
            {
                activity.PerformDestroy();
            }
        }

        private static void ResumeTop()
        {
            var top = Stack.LastOrDefault();
            if (top == null || top.State == ActivityState.Resumed)
            {
                return;
            }

            if (top.State == ActivityState.Stopped)
            {
                top.PerformStart(true);
            }

            top.PerformResume();
        }

        private static void ReadManifest(Assembly app)
        {
            using var stream = app.GetManifestResourceStream("AndroidManifest.xml");
            if (stream == null)
            {
                PackageName = app.GetName().Name.ToLowerInvariant();
                return;
            }

            XNamespace android = "http://schemas.android.com/apk/res/android";
            var manifest = XDocument.Load(stream).Root;
            PackageName = (string)manifest.Attribute("package") ?? app.GetName().Name.ToLowerInvariant();
            VersionName = (string)manifest.Attribute(android + "versionName") ?? VersionName;
            VersionCode = int.TryParse((string)manifest.Attribute(android + "versionCode"), out var code) ? code : VersionCode;
        }

        private static void Quietly(Action action)
        {
            try
            {
                action();
            }
            catch (Exception)
            {
                // Reset goes on whatever the app does while being torn down.
            }
        }

        private static void Record<T>(List<T> list, T item)
        {
            lock (list)
            {
                list.Add(item);
            }
        }

        private static void Clear<T>(List<T> list)
        {
            lock (list)
            {
                list.Clear();
            }
        }

        private static IReadOnlyList<T> Snapshot<T>(List<T> list)
        {
            lock (list)
            {
                return list.ToArray();
            }
        }
    }
}
