/*
 * Hosts the app's main screen: a bottom tab bar whose selections run navigation commands on
 * GlobalNavigationViewModel, plus a shake gesture that opens the club card. OnCreate builds the
 * tabs, opens shared preferences and wires an accelerometer-driven ShakeDetector. Unless the view
 * model reports a load error, it then shows the home content. The shake listener is registered
 * only between OnResume and OnPause, its handler is removed in OnDestroy, and Dispose releases the
 * detector, sensor manager and tab layout. Back presses send the user to the device home screen
 * instead of closing the activity.
 */
using Android.Graphics;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Widget;
using Android.Views;
using MvvmCross.Droid.Support.V7.AppCompat;
using Renroren.ViewModels;
using Android.Net;
using Android.Content.PM;
using Android.Hardware;
using Java.Lang;
using Plugin.Settings;
using Renroren.Droid.Helpers;
using Renroren.Droid.Controls;

namespace Renroren.Droid.Views
{
    /// <summary>
    /// SingleTop means a launch while this activity is already on top reuses it instead of stacking
    /// a second copy; the window stays portrait and the soft keyboard stays hidden.
    /// </summary>
    [MvvmCross.Platforms.Android.Presenters.Attributes.MvxActivityPresentation]
    [Activity(Theme = "@style/AppTheme.Forms"
        , LaunchMode = LaunchMode.SingleTop
        , ResizeableActivity = true
        , ScreenOrientation = ScreenOrientation.Portrait
        , WindowSoftInputMode = global::Android.Views.SoftInput.StateAlwaysHidden)]
    public class GlobalNavigationView : MvvmCross.Droid.Support.V7.AppCompat.MvxAppCompatActivity<GlobalNavigationViewModel>,
  Android.Support.Design.Widget.TabLayout.IOnTabSelectedListener
    {
        private SensorManager _sensorManager;
        private Sensor _sensor;
        private ShakeDetector _shakeDetector;
        /// <summary>
        /// Kept in a field so OnDestroy can unsubscribe the same delegate instance; a new lambda
        /// would not match and would leave the handler attached.
        /// </summary>
        private ShakeDetector.OnShakeHandler _shakeHandler;

        /// <summary>
        /// Opened in OnCreate on the "UserInfo" file and written only by SaveUserCredentials.
        /// </summary>
        public Android.Content.ISharedPreferences preferences;

        protected BindableHud BindableHud { get; set; }
        TabLayout _tabLayout;

        /// <summary>
        /// Tapping the tab that is already selected does nothing, so its navigation command is not
        /// run again.
        /// </summary>
        public void OnTabReselected(TabLayout.Tab tab)
        {

        }

        public void OnTabSelected(TabLayout.Tab tab)
        {
            // Positions follow the order SetupTabs adds the tabs: 0 Home, 1 ClubCard (which runs
            // the rewards command), 2 Pharmacy, 3 Shop, 4 the icon-only More tab. Any other
            // position returns without navigating.
            switch (tab.Position)
            {
                default:
                    return;

                case 0:
                    ViewModel.ShowHomeCommand.Execute();
                    break;

                case 1:
                    ViewModel.MyClubCardRewardsViewCommand.Execute();
                    break;

                case 2:
                    ViewModel.ShowPharmacyMenuCommand.Execute();
                    break;

                case 3:
                    ViewModel.ShowShopMenuCommand.Execute();
                    break;

                case 4:
                    ViewModel.ShowMoreMenuCommand.Execute();
                    break;
            }
        }

        public void OnTabUnselected(TabLayout.Tab tab)
        {

        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Must come before SetContentView, because Android rejects window feature requests
            // once content has been set.
            RequestWindowFeature(Android.Views.WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.view_main_navigation);

            // Needs the content view inflated first, since SetupTabs looks up the tab layout by
            // id.
            SetupTabs();

            preferences = global::Android.App.Application.Context.GetSharedPreferences("UserInfo", FileCreationMode.Private);

            _sensorManager = (SensorManager)GetSystemService(SensorService);
            _sensor = _sensorManager.GetDefaultSensor(SensorType.Accelerometer);
            _shakeDetector = new ShakeDetector();

            // Each shake runs the club card command only when it can currently execute; the shake
            // count is ignored.
            _shakeHandler = (sender, shakeCount) =>
            {
                if(ViewModel.ShowClubCardCommand.CanExecute())
                    ViewModel.ShowClubCardCommand.Execute();
            };

            _shakeDetector.Shaken += _shakeHandler;

            BindableHud = new BindableHud(this);

            // SetupTabs selects Home before the listener is attached, so OnTabSelected never fires
            // for it. Home content is shown here instead, and skipped when the view model flagged
            // a load error.
            if(!ViewModel.LoadError)
            {
                ViewModel.ShowHomeCommand.Execute();
            }

            // Runs after preferences is assigned, which it depends on.
            SaveUserCredentials();
        }

        /// <summary>
        /// Saves only when both the login id and the password are non-empty. The login id becomes
        /// the preference key and the password its value, so a different login id adds a separate
        /// entry. Apply writes to disk asynchronously.
        /// </summary>
        private void SaveUserCredentials()
        {
            var isValidEmail = !string.IsNullOrEmpty(ViewModel.UserLoginId);
            var isValidPassword = !string.IsNullOrEmpty(ViewModel.Password);

            if (isValidEmail && isValidPassword)
            {
                var editor = preferences.Edit();
                editor.PutString(ViewModel.UserLoginId, ViewModel.Password);
                editor.Apply();
            }
        }

        /// <summary>
        /// Base is not called, so the activity never finishes here: the device home screen is
        /// launched in a new task and this activity stays in the background.
        /// </summary>
        public override void OnBackPressed()
        {
            Intent intent = new Intent(Intent.ActionMain);
            intent.AddCategory(Intent.CategoryHome);
            intent.SetFlags(ActivityFlags.NewTask);
            this.StartActivity(intent);
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (_sensorManager != null)
            {
                // Shakes are detected only while the activity is in the foreground, at the UI
                // sampling rate. The null check skips registration once Dispose has released the
                // sensor manager.
                _sensorManager.RegisterListener(_shakeDetector, _sensor, SensorDelay.Ui);
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            if (_sensorManager != null)
            {
                _sensorManager.UnregisterListener(_shakeDetector);
            }
        }

        protected override void OnDestroy()
        {
            // Unsubscribes the handler stored in OnCreate before the base teardown runs.
            _shakeDetector.Shaken -= _shakeHandler;
            base.OnDestroy();
        }

        //clean up any managed members
        protected override void Dispose(bool disposing)
        {
            // Only managed wrappers are released, and only when disposing is true. Each field is
            // nulled so the null checks in OnResume and OnPause skip it afterwards.
            if(disposing)
            {
                if(_shakeDetector != null)
                {
                    _shakeDetector.Dispose();
                    _shakeDetector = null;
                }

                if(_sensorManager != null)
                {
                    _sensorManager.Dispose();
                    _sensorManager = null;
                }

                if (_tabLayout != null)
                {
                    // The listener is removed before the layout is disposed, so the layout no
                    // longer refers back to this activity.
                    _tabLayout.RemoveOnTabSelectedListener(this);
                    _tabLayout.Dispose();
                    _tabLayout = null;
                }
            }
            base.Dispose(disposing);
        }

        protected void ShowFragment(string tag, int contentId, Bundle bundle, bool forceAddToBackStack = false, bool forceReplaceFragment = false)
        {
            ShowFragment(tag, contentId, bundle, forceAddToBackStack, true);
        }

        void SetupTabs()
        {
            // One typeface is loaded from the app assets and shared by the four text tabs.
            var typeface = Typeface.CreateFromAsset(global::Android.App.Application.Context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");

            _tabLayout = FindViewById<TabLayout>(Resource.Id.tabs);

            CreateCustomTab(_tabLayout, "Home", Resource.Drawable.home, true, typeface);
            CreateCustomTab(_tabLayout, "ClubCard", Resource.Drawable.pharmacy, false, typeface);
            CreateCustomTab(_tabLayout, "Pharmacy", Resource.Drawable.cross, false, typeface);
            CreateCustomTab(_tabLayout, "Shop", Resource.Drawable.shop, false, typeface);
            CreateCustomTabNoText(_tabLayout, Resource.Drawable.more, false);

            // Attached only after every tab exists, so adding the preselected Home tab triggers no
            // navigation.
            _tabLayout.AddOnTabSelectedListener(this);
        }

        void CreateCustomTab(TabLayout tabLayout, string title, int iconResource, bool setSelected, Typeface typeface)
        {
            var newTab = tabLayout.NewTab();

            // Inflated without a parent; the layout's root must be a TextView or the cast throws.
            var tabView = (TextView)LayoutInflater.From(this).Inflate(Resource.Layout.tab_view_home, null);
            tabView.Text = title;
            // Puts the icon in the top slot, above the title, at its intrinsic size.
            tabView.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, iconResource, 0, 0);
            tabView.Typeface = typeface;
            newTab.SetCustomView(tabView);

            tabLayout.AddTab(newTab, setSelected);
        }

        void CreateCustomTabNoText(TabLayout tabLayout, int iconResource, bool setSelected)
        {
            // Uses the default tab view with only an icon, so this tab gets no title or custom
            // typeface.
            var newTab = tabLayout.NewTab();
            newTab.SetIcon(iconResource);
            tabLayout.AddTab(newTab, setSelected);
        }
    }
}
