// Stand-in for Mono.Android (Android.App.Activity): a screen. The stand-in device (Device) creates it for an intent
// and drives OnCreate/OnStart/OnResume/OnPause/OnStop/OnDestroy; the content view is a FrameLayout with id
// Android.Resource.Id.Content that SetContentView fills by inflating the app's layout. RunOnUiThread runs the action
// at once on the main thread and posts it there from another thread (see Device).
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class Activity : ContextWrapper
    {
        private Window _window;

        public Activity()
        {
        }

        protected Activity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Intent Intent { get; set; }

        public Application Application => Device.Application;

        /// <summary>
        /// Falls back to the activity itself when the device has no application; on Android this is
        /// never the activity.
        /// </summary>
        public override Context ApplicationContext => (Context)Device.Application ?? this;

        public virtual LayoutInflater LayoutInflater => (LayoutInflater)GetSystemService(LayoutInflaterService);

        public IWindowManager WindowManager => Device.WindowManager;

        public Window Window => _window ??= new Window(this);

        public bool IsFinishing { get; internal set; }

        public bool IsDestroyed => State == ActivityState.Destroyed;

        public string Title { get; set; }

        internal ActivityState State { get; set; }

        internal Activity LaunchedFrom { get; set; }

        public void SetTitle(int titleId) => Title = GetString(titleId);

        public virtual void SetContentView(int layoutResID)
        {
            var content = Window.ContentParent;
            content.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, content, true);
        }

        public virtual void SetContentView(View view)
        {
            var content = Window.ContentParent;
            content.RemoveAllViews();
            content.AddView(view);
        }

        public View FindViewById(int id) => Window.DecorView.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        /// <summary>
        /// Always returns true and changes nothing, whatever the feature and whenever it is called.
        /// Android throws if it is called after content has been added.
        /// </summary>
        public bool RequestWindowFeature(WindowFeatures featureId) => true;

        public void RunOnUiThread(Action action) => Device.Post(Device.LooperOf(this), action);

        public virtual void Finish()
        {
            if (IsFinishing)
            {
                return;
            }

            IsFinishing = true;
            Device.FinishActivity(this);
        }

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Device.RequestPermissions(this, permissions, requestCode);
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public override void StartActivity(Intent intent)
        {
            Device.StartActivity(this, intent, -1);
        }

        /// <summary>
        /// An override of this or the other lifecycle methods that does not call the base method
        /// goes unnoticed here; Android throws SuperNotCalledException.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            Device.Application?.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));
        }

        protected virtual void OnStart()
        {
            Device.Application?.Dispatch(c => c.OnActivityStarted(this));
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
            Device.Application?.Dispatch(c => c.OnActivityResumed(this));
        }

        protected virtual void OnPause()
        {
            Device.Application?.Dispatch(c => c.OnActivityPaused(this));
        }

        protected virtual void OnStop()
        {
            Device.Application?.Dispatch(c => c.OnActivityStopped(this));
        }

        protected virtual void OnDestroy()
        {
            Device.Application?.Dispatch(c => c.OnActivityDestroyed(this));
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnSaveInstanceState(Bundle outState)
        {
            Device.Application?.Dispatch(c => c.OnActivitySaveInstanceState(this, outState));
        }

        internal void PerformCreate(Bundle savedInstanceState)
        {
            State = ActivityState.Created;
            OnCreate(savedInstanceState);
            DispatchFragments(ActivityState.Created);
        }

        internal void PerformStart(bool restart)
        {
            if (restart)
            {
                OnRestart();
            }

            OnStart();
            State = ActivityState.Started;
            DispatchFragments(ActivityState.Started);
        }

        internal void PerformResume()
        {
            OnResume();
            State = ActivityState.Resumed;
            DispatchFragments(ActivityState.Resumed);
        }

        internal void PerformPause()
        {
            DispatchFragments(ActivityState.Started);
            OnPause();
            State = ActivityState.Started;
        }

        internal void PerformStop()
        {
            DispatchFragments(ActivityState.Stopped);
            OnStop();
            State = ActivityState.Stopped;
        }

        internal void PerformDestroy()
        {
            DispatchFragments(ActivityState.Destroyed);
            OnDestroy();
            State = ActivityState.Destroyed;
        }

        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        internal void PerformRequestPermissionsResult(int requestCode, string[] permissions, Permission[] results)
        {
            OnRequestPermissionsResult(requestCode, permissions, results);
        }

        // FragmentActivity moves its fragments along with the activity.
        internal virtual void DispatchFragments(ActivityState state)
        {
        }
    }

    internal enum ActivityState
    {
        Initializing = 0,
        Created = 1,
        Stopped = 2,
        Started = 3,
        Resumed = 4,
        Destroyed = 5,
    }
}
