// Stand-in for the Android Support Library v4 (Android.Support.V4.App.Fragment, DialogFragment): a fragment's
// lifecycle is run by its FragmentManager: OnAttach, OnCreate, OnCreateView (its view goes into the container),
// OnViewCreated, OnActivityCreated, OnStart, OnResume, and back down OnPause, OnStop, OnDestroyView, OnDestroy,
// OnDetach. RequestPermissions answers on the host activity's main thread (from another thread it waits for it).
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    public class Fragment : Java.Lang.Object
    {
        public Fragment()
        {
        }

        protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        internal FragmentState State { get; set; }

        internal ViewGroup Container { get; set; }

        public FragmentActivity Activity { get; internal set; }

        public Context Context => Activity;

        public Resources Resources => Activity?.Resources ?? throw new InvalidOperationException($"Fragment {GetType().Name} not attached to a context.");

        public View View { get; internal set; }

        public Bundle Arguments { get; set; }

        public string Tag { get; internal set; }

        public int Id { get; internal set; }

        public bool RetainInstance { get; set; }

        public bool IsAdded => FragmentManager != null && !IsRemoving;

        public bool IsRemoving { get; internal set; }

        public bool IsDetached { get; internal set; }

        public bool IsHidden { get; internal set; }

        public bool IsResumed => State == FragmentState.Resumed;

        public bool IsVisible => IsAdded && !IsHidden && View != null && View.Visibility == ViewStates.Visible;

        public virtual bool UserVisibleHint { get; set; } = true;

        public FragmentManager FragmentManager { get; internal set; }

        public LayoutInflater LayoutInflater => Activity?.LayoutInflater;

        public string GetString(int resId) => Resources.GetString(resId);

        public void StartActivity(Intent intent)
        {
            var host = Activity ?? throw new InvalidOperationException($"Fragment {GetType().Name} not attached to Activity");
            host.StartActivity(intent);
        }

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            // No prompt is shown: each result comes from Device.IsPermissionGranted, so a denied
            // permission stays denied, where Android would ask the user.
            Device.RunNow(Activity, () =>
            {
                var results = Array.ConvertAll(permissions, p => Device.IsPermissionGranted(p) ? Permission.Granted : Permission.Denied);
                OnRequestPermissionsResult(requestCode, permissions, results);
            });
        }

        public virtual void OnAttach(Context context)
        {
            if (context is Android.App.Activity activity)
            {
                OnAttach(activity);
            }
        }

        public virtual void OnAttach(Android.App.Activity activity)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnActivityCreated(Bundle savedInstanceState)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnDetach()
        {
        }

        public virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        public virtual void OnHiddenChanged(bool hidden)
        {
        }

        public virtual void SetMenuVisibility(bool menuVisible)
        {
        }

        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        internal virtual void AfterActivityCreated()
        {
        }

        internal virtual void AfterStart()
        {
        }

        internal virtual void BeforeDestroyView()
        {
        }
    }

    internal enum FragmentState
    {
        Initializing = 0,
        Created = 1,
        ActivityCreated = 2,
        Started = 3,
        Resumed = 4,
    }

    public class DialogFragment : Fragment
    {
        public DialogFragment()
        {
        }

        protected DialogFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Dialog Dialog { get; private set; }

        /// <summary>
        /// Only stored: the dialog never hears of it, while Android's DialogFragment also applies a
        /// new value to a dialog it already has.
        /// </summary>
        public bool Cancelable { get; set; } = true;

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

        // Adds the fragment without a container; its dialog is created and shown.
        public void Show(FragmentManager manager, string tag)
        {
            manager.BeginTransaction().Add(this, tag).Commit();
        }

        public void Dismiss()
        {
            Dialog?.Dismiss();
            FragmentManager?.BeginTransaction().Remove(this).Commit();
        }

        internal override void AfterActivityCreated()
        {
            // OnCreateDialog always gets null here, where Android passes the fragment's saved
            // state.
            Dialog ??= OnCreateDialog(null);
        }

        internal override void AfterStart()
        {
            Dialog?.Show();
        }

        internal override void BeforeDestroyView()
        {
            Dialog?.Dismiss();
            Dialog = null;
        }
    }
}
