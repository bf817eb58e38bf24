// Stand-in for the Android Support Library v7 appcompat (Android.Support.V7.App.AppCompatActivity, ActionBar,
// Android.Support.V7.Widget.Toolbar and the AppCompat widgets): the support action bar wraps the toolbar set with
// SetSupportActionBar and keeps its title and up-button flag.
using System;
using Android.Content;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Util;
using Android.Widget;

namespace Android.Support.V7.App
{
    public class AppCompatActivity : FragmentActivity
    {
        public AppCompatActivity()
        {
        }

        protected AppCompatActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Stays null until SetSupportActionBar gives a toolbar, whereas in the library an activity
        /// whose theme has an action bar gets one without a toolbar.
        /// </summary>
        public ActionBar SupportActionBar { get; private set; }

        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            SupportActionBar = toolbar == null ? null : new ActionBar(toolbar);
        }
    }

    public class ActionBar : Java.Lang.Object
    {
        internal ActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            Toolbar = toolbar;
        }

        public Android.Support.V7.Widget.Toolbar Toolbar { get; }

        public bool DisplayHomeAsUpEnabled { get; private set; }

        public bool IsShowing { get; private set; } = true;

        public string Title
        {
            get => Toolbar.Title;
            set => Toolbar.Title = value;
        }

        /// <summary>
        /// Only the flag is stored, and the toolbar shows no up button, unlike the library, which
        /// shows its navigation icon.
        /// </summary>
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => DisplayHomeAsUpEnabled = showHomeAsUp;

        /// <summary>
        /// Only IsShowing changes and the toolbar stays visible, unlike the library, which hides
        /// the toolbar view.
        /// </summary>
        public void Hide() => IsShowing = false;

        public void Show() => IsShowing = true;
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : Android.Views.ViewGroup
    {
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public string Title { get; set; }
    }

    public class AppCompatEditText : EditText
    {
        public AppCompatEditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public AppCompatEditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected AppCompatEditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }

    public class AppCompatCheckBox : CheckBox
    {
        public AppCompatCheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class SwitchCompat : CompoundButton
    {
        public SwitchCompat(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
