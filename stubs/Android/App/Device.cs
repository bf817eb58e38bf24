// Stand-in only (no such type in Mono.Android): Device plays the Android system for the app. It launches the
// application, keeps the activity back stack and runs the activity lifecycle, and records what the user would see
// outside the app's own views.
// Threads: each launch gets a main thread (MainLooper, whose SynchronizationContext is Application.SynchronizationContext)
// and everything Android does on its main thread runs there: the application's and activities' lifecycle (Launch,
// StartActivity, Finish, Back, permission results), fragment transactions, sensor events, taps (View.PerformClick ...),
// RunOnUiThread/Handler.Post/View.Post. Lifecycle work is one step at a time: a lifecycle call made on the main thread
// while a step runs (e.g. StartActivity inside OnCreate) is queued and runs right after that step, otherwise it runs
// at once. A lifecycle call from another thread is posted to the main thread of the app the context belongs to;
// Launch, Back, PushSensorEvent and RunOnMainThread wait for it (a test's press returns once it has been delivered),
// and a fragment transaction committed from another thread waits for it too. An exception escaping work on the main
// thread is recorded in Crashes (Android would crash the app) and the thread goes on. Reset runs what is queued on the
// main thread, tears the app down there and stops the thread: work posted to it later (an await of the ended app
// resuming, a late RunOnUiThread) is dropped, so it cannot reach the next launch.
// Test hooks: Launch, Back, Reset, PushSensorEvent, RunOnMainThread (runs a test's action on the main thread and
// waits for it), DeniedPermissions, and the recorded Toasts, Dialogs, ExternalIntents, Notifications, Crashes and
// MissedViewIds (ids that FindViewById looked up and found no view for).
// Reset also restores the other device test hooks (Build.VERSION.SdkInt,
// FingerprintManagerCompat.HardwareDetected/FingerprintsEnrolled).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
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
        // How long a call from another thread waits for the main thread.
        private static readonly TimeSpan MainThreadTimeout = TimeSpan.FromSeconds(30);

        private static readonly object Sync = new object();
        private static readonly List<Activity> Stack = new List<Activity>();
        private static readonly List<string> ToastList = new List<string>();
        private static readonly List<AlertDialog> DialogList = new List<AlertDialog>();
        private static readonly List<Intent> ExternalIntentList = new List<Intent>();
        private static readonly List<Notification> NotificationList = new List<Notification>();
        private static readonly List<int> MissedViewIdList = new List<int>();
        private static readonly List<Exception> CrashList = new List<Exception>();
        private static readonly Dictionary<string, ISharedPreferences> Preferences = new Dictionary<string, ISharedPreferences>();
        private static MainLooper _looper;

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

        // Exceptions that escaped work on the main thread since the last Reset.
        public static IReadOnlyList<Exception> Crashes => Snapshot(CrashList);

        // The main thread of the running launch (null when no app runs).
        internal static MainLooper Looper => Volatile.Read(ref _looper);

        // Test hook: permissions the user refuses (e.g. Manifest.Permission.Camera); everything else is granted.
        public static ISet<string> DeniedPermissions { get; } = new HashSet<string>();

        internal static SensorManager SensorManager { get; private set; } = new SensorManager();

        internal static NotificationManager NotificationManager { get; } = new NotificationManager();

        internal static IWindowManager WindowManager { get; } = new WindowManagerImpl();

        internal static AssetManager Assets { get; } = new AssetManager();

        internal static ContentResolver ContentResolver { get; } = new ContentResolver();

        internal static PackageManager PackageManager { get; } = new PackageManager();

        // Creates the [Application] class of the app, its declared content providers (DeclaredProviders), runs their and its
        // OnCreate and starts the MainLauncher activity.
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

            MainLooper looper;
            lock (Sync)
            {
                if (Application != null || _looper != null)
                {
                    throw new InvalidOperationException("The device is already running an application; call Device.Reset() first.");
                }

                looper = new MainLooper(RecordCrash);
                Volatile.Write(ref _looper, looper);
            }

            Application application = null;
            looper.Invoke(() =>
            {
                AppAssembly = app;
                ReadManifest(app);
                application = (Application)Activator.CreateInstance(applicationType, nonPublic: true);
                Application = application;
                Android.App.Application.Context = application;
                foreach (var provider in DeclaredProviders(app))
                {
                    provider.Context = application;
                    Run(looper, () => provider.OnCreate());
                }

                Run(looper, () => application.OnCreate());

                var intent = new Intent(application, launcherType);
                intent.SetAction(Intent.ActionMain);
                intent.AddCategory(Intent.CategoryLauncher);
                intent.AddFlags(ActivityFlags.NewTask);
                StartActivity(application, intent, -1);
            }, MainThreadTimeout);
            return application;
        }

        // The content providers of the app's merged manifest: those marked [ContentProvider] in the app and the Android
        // libraries it references, created as Android creates them at process start.
        private static IEnumerable<ContentProvider> DeclaredProviders(Assembly app)
        {
            var android = typeof(ContentProvider).Assembly.GetName().Name;
            return new[] { app }
                .Concat(app.GetReferencedAssemblies().Select(Assembly.Load)
                    .Where(library => library.GetReferencedAssemblies().Any(reference => reference.Name == android)))
                .SelectMany(assembly => assembly.GetTypes())
                .Where(t => !t.IsAbstract && typeof(ContentProvider).IsAssignableFrom(t) && t.GetCustomAttribute<ContentProviderAttribute>() != null)
                .Select(t => (ContentProvider)Activator.CreateInstance(t))
                .ToList();
        }

        // Presses the back button: OnBackPressed of the top activity.
        public static void Back()
        {
            Press(() => Stack.LastOrDefault()?.OnBackPressed());
        }

        // Destroys every activity, forgets the application and everything recorded; with clearData false the app's
        // shared preferences stay, as when Android kills the process and the app is started again.
        public static void Reset(bool clearData = true)
        {
            var looper = Looper;
            if (looper != null)
            {
                looper.Quit(() => TearDown(looper), MainThreadTimeout);
            }

            lock (Sync)
            {
                Volatile.Write(ref _looper, null);
                Stack.Clear();
                Application = null;
            }

            Clear(ToastList);
            Clear(DialogList);
            Clear(ExternalIntentList);
            Clear(NotificationList);
            Clear(MissedViewIdList);
            Clear(CrashList);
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
        }

        // Test hook: runs the action on the app's main thread and returns when it has run (at once when called there);
        // its exception reaches the caller.
        public static void RunOnMainThread(Action action)
        {
            var looper = Looper ?? throw new InvalidOperationException("No app is running on the device.");
            if (!looper.Invoke(action, MainThreadTimeout))
            {
                throw new InvalidOperationException("The app stopped before the action ran.");
            }
        }

        // Test hook: the device's sensor of this type reports the values to every registered listener.
        public static void PushSensorEvent(SensorType type, params float[] values)
        {
            Press(() => SensorManager.Deliver(type, values));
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

            Run(LooperOf(from), () => DoStartActivity(from, intent));
        }

        internal static void FinishActivity(Activity activity)
        {
            Run(LooperOf(activity), () => DoFinish(activity));
        }

        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Run(LooperOf(activity), () =>
            {
                var results = permissions.Select(p => IsPermissionGranted(p) ? Permission.Granted : Permission.Denied).ToArray();
                activity.PerformRequestPermissionsResult(requestCode, permissions, results);
            });
        }

        internal static void RecordToast(string text) => Record(ToastList, text);

        internal static void RecordDialog(AlertDialog dialog) => Record(DialogList, dialog);

        internal static void RecordNotification(Notification notification) => Record(NotificationList, notification);

        internal static void RecordMissedView(int id) => Record(MissedViewIdList, id);

        // The main thread a context's work goes to: the one of the launch that created it (else the running one).
        internal static MainLooper LooperOf(Context context) => context?.Looper ?? Looper;

        // RunOnUiThread, Handler.Post, View.Post: inline on the main thread, posted to it from another thread
        // (dropped once that app has stopped); inline when there is no app at all.
        internal static void Post(MainLooper looper, Action work)
        {
            if (looper == null || looper.IsCurrent)
            {
                work();
                return;
            }

            looper.Enqueue(work);
        }

        // A tap or other input on a view: runs on the context's main thread; from another thread it waits for it.
        internal static T OnMainThread<T>(Context context, Func<T> work)
        {
            var looper = LooperOf(context);
            if (looper == null || looper.IsCurrent)
            {
                return work();
            }

            var result = default(T);
            looper.Invoke(() => result = work(), MainThreadTimeout);
            return result;
        }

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

        // Runs lifecycle work as the main looper does (see the header); dropped when its app is gone.
        private static void Run(MainLooper looper, Action work)
        {
            if (looper == null)
            {
                return;
            }

            if (!looper.IsCurrent)
            {
                looper.Enqueue(() => Run(looper, work));
                return;
            }

            if (looper.InStep)
            {
                looper.Pending.Enqueue(work);
                return;
            }

            Step(looper, work);
        }

        // Runs work at once as a lifecycle step (inline inside one) on the context's main thread; from another thread it
        // waits for the main thread to run it. Work queued meanwhile runs after.
        internal static void RunNow(Context context, Action work)
        {
            var looper = LooperOf(context);
            if (looper == null)
            {
                work();
            }
            else if (!looper.IsCurrent)
            {
                looper.Invoke(() => RunNow(context, work), MainThreadTimeout);
            }
            else if (looper.InStep)
            {
                work();
            }
            else
            {
                Step(looper, work);
            }
        }

        // A test's press (back button, sensor): a lifecycle step on the main thread; the caller waits for it.
        private static void Press(Action work)
        {
            var looper = Looper;
            looper?.Invoke(() => Run(looper, work), MainThreadTimeout);
        }

        private static void Step(MainLooper looper, Action work)
        {
            looper.InStep = true;
            try
            {
                work();
                while (looper.Pending.Count > 0)
                {
                    looper.Pending.Dequeue()();
                }
            }
            catch
            {
                looper.Pending.Clear();
                throw;
            }
            finally
            {
                looper.InStep = false;
            }
        }

        // On the main thread, before it stops: destroys every activity and terminates the application.
        private static void TearDown(MainLooper looper)
        {
            looper.Pending.Clear();
            for (var i = Stack.Count - 1; i >= 0; i--)
            {
                var activity = Stack[i];
                Quietly(() => TakeDown(activity));
            }

            var application = Application;
            if (application != null)
            {
                Quietly(application.OnTerminate);
            }
        }

        private static void RecordCrash(Exception ex)
        {
            Trace.WriteLine($"Device: the app crashed on its main thread: {ex}");
            Record(CrashList, ex);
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
            lock (Sync)
            {
                Stack.Add(created);
            }

            created.PerformCreate(null);
            ActivityCreated?.Invoke(created);

            if (created.IsFinishing)
            {
                Destroy(created);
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

            lock (Sync)
            {
                Stack.Remove(activity);
            }

            if (wasTop)
            {
                ResumeTop();
            }

            TakeDown(activity);
        }

        private static void Destroy(Activity activity)
        {
            activity.IsFinishing = true;
            lock (Sync)
            {
                Stack.Remove(activity);
            }

            TakeDown(activity);
        }

        // Runs what is left of an activity's lifecycle: OnPause if it is resumed, OnStop if started, OnDestroy.
        private static void TakeDown(Activity activity)
        {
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
