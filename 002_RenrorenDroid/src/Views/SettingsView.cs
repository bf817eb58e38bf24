/*
 * Settings screen that hides the fingerprint-related controls when fingerprint login cannot be
 * used on the device. It does this only for a user who already has a value saved under their login
 * id in the private "UserInfo" shared preferences. Otherwise the layout is shown as inflated.
 */
using Android.App;
using Android.OS;
using Android.Content;
using Android.Support.V4.Content;
using Android.Views;
using Android.Content.PM;
using Renroren.Droid.Controls;
using Android.Preferences;
using Android.Support.V4.Hardware.Fingerprint;
using Android.Support.V7.Widget;
using MvvmCross.Commands;
using Android.Net;
using ZXing;
using ZXing.Mobile;
using Android.Support.V7.App;
using Java.Security;
using Java.Interop;
using Plugin.CurrentActivity;
using Android.Graphics;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Widget;
using Android.Transitions;
using Java.Lang.Ref;
using Java.Nio;
using Renroren.ViewModels;
using Newtonsoft.Json;

namespace Renroren.Droid.Views
{
    [Activity(ResizeableActivity = true,
    Theme = "@style/AppTheme.Forms",
    ScreenOrientation = ScreenOrientation.Portrait,
       WindowSoftInputMode = SoftInput.StateHidden)]
    public class SettingsView : BaseAppCompatActivity<SettingsViewModel>
    {
        public ISharedPreferences preferences;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.SettingsView);
            // Opened with the application context, so this is the same preferences file wherever
            // else the app opens "UserInfo" by name.
            preferences = Application.Context.GetSharedPreferences("UserInfo", FileCreationMode.Private);

            // An empty or missing entry under the user's login id leaves the fingerprint controls
            // untouched.
            if (!string.IsNullOrEmpty(preferences.GetString(ViewModel.UserLoginId, string.Empty)))
            {
                RenrorenTextView password = FindViewById<RenrorenTextView>(Resource.Id.passwordTitle);
                SwitchCompat fingerprintSwitch = FindViewById<SwitchCompat>(Resource.Id.fingerprintSwitch);
                RenrorenTextView passwordHelper = FindViewById<RenrorenTextView>(Resource.Id.passwordHelper);

                FingerprintManagerCompat manager = FingerprintManagerCompat.From(this);

                // Equivalent to "no sensor, or a sensor with no enrolled fingerprints". Invisible
                // hides the three controls but keeps their space in the layout.
                if (!manager.IsHardwareDetected || ((manager.IsHardwareDetected) && !manager.HasEnrolledFingerprints))
                {
                    password.Visibility = ViewStates.Invisible;
                    fingerprintSwitch.Visibility = ViewStates.Invisible;
                    passwordHelper.Visibility = ViewStates.Invisible;
                }
            }
        }
    }
}
