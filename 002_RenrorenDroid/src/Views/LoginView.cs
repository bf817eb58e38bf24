/*
 * Runs the login screen. The sign-in button runs the view model's login command and, after a
 * successful login, stores the typed password in shared preferences under the typed username. On
 * creation, if fingerprint login is possible and the view model's ShowBiometricButton is false, it
 * shows an information dialog and starts a fingerprint scan. AuthenticationCallback then puts the
 * stored password and UserLoginId into the view model and runs the same login command; a failed
 * scan only shows a toast. The fingerprint button is hidden in every case.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Support.V4.Hardware.Fingerprint;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Renroren.Droid.Controls;
using Renroren.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views;
using CancellationSignal = Android.Support.V4.OS.CancellationSignal;

namespace Renroren.Droid.Views
{
    [Activity(
        ResizeableActivity = true,
        Theme = "@style/AppTheme.Forms",
        ScreenOrientation = ScreenOrientation.Portrait,
        WindowSoftInputMode = SoftInput.StateAlwaysHidden | SoftInput.AdjustPan)]
    public class LoginView : MvxActivity<LoginViewModel>
    {
        /// <summary>
        /// Set in OnCreate; CanUseFingerprint and LogUserIn read it, so neither can run before that
        /// point.
        /// </summary>
        private FingerprintManagerCompat fingerprintManager;
        private CancellationSignal cancellation;
        public ISharedPreferences preferences;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.view_login);
            SetFont();
            var bindableHud = new BindableHud(this);
            var bindingSet = this.CreateBindingSet<LoginView, LoginViewModel>();
            bindingSet.Bind(bindableHud).For(b => b.Visible).To(vm => vm.IsBusy);
            bindingSet.Apply();
            fingerprintManager = FingerprintManagerCompat.From(this);
            cancellation = new CancellationSignal();
            // The "UserInfo" preferences map each username to its password; LogUserIn reads from
            // the same file.
            preferences = Application.Context.GetSharedPreferences("UserInfo", FileCreationMode.Private);

            Button loginUsingPinButton = FindViewById<Button>(Resource.Id.btnLogin);
            ImageButton loginUsingFingerprintButton = FindViewById<ImageButton>(Resource.Id.loginUsingFingerPrint);

            // The handler starts the sign-in task and returns at once; the preference write
            // happens later, once the login command completes.
            loginUsingPinButton.Click += async (sender, e) =>
            {
                SignIn_ButtonClicked();
            };
            loginUsingFingerprintButton.Visibility = ViewStates.Invisible;
            // The fingerprint prompt starts automatically only when all device checks pass and
            // ShowBiometricButton is false; otherwise the user signs in with the button.
            if (CanUseFingerprint() && !ViewModel.ShowBiometricButton)
            {
                LogUserIn(this);
            }
        }

        private async Task SignIn_ButtonClicked()
        {
            await ViewModel.LoginCommand.ExecuteAsync();
            // Credentials are saved only when the command has set isLoggedIn, so a failed login
            // writes nothing.
            if (ViewModel.isLoggedIn)
            {
                ISharedPreferencesEditor editor = preferences.Edit();
                var username = this.FindViewById<TextInputEditText>(Resource.Id.txtEmail).Text;
                var password = this.FindViewById<TextInputEditText>(Resource.Id.txtPassword).Text;
                ViewModel.UserLoginId = username;
                // The username text is the key and the password the value, so a later login under
                // the same username overwrites the earlier entry. Apply writes asynchronously.
                editor.PutString(username, password);
                editor.Apply();
            }
        }

        /// <summary>
        /// The dialog is for information only: its Cancel button has an empty handler and does not
        /// stop the fingerprint scan.
        /// </summary>
        private void LoginUsingFingerprintPopup(Activity activity)
        {
            var alertDialog = new AlertDialog.Builder(activity);
            alertDialog.SetTitle("Use your fingerprint to login");
            alertDialog.SetMessage("Place your fingerprint on the sensor to log into the app");
            alertDialog.SetNeutralButton("Cancel", (senderAlert, args) => { });
            alertDialog.Show();
        }

        /// <summary>
        /// Returns true only when all three checks pass: sensor hardware is present, at least one
        /// fingerprint is enrolled and the UseFingerprint permission is granted.
        /// </summary>
        private bool CanUseFingerprint()
        {
            if (fingerprintManager.IsHardwareDetected
                && fingerprintManager.HasEnrolledFingerprints
                && ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.UseFingerprint) == Permission.Granted)
            {
                return true;
            }
            return false;
        }

        private void LogUserIn(Activity activity)
        {
            LoginUsingFingerprintPopup(activity);
            var cancellationSignal = new CancellationSignal();
            // If nothing is stored under the current UserLoginId, GetString returns the empty
            // default, and the callback then skips the login.
            var password = preferences.GetString(ViewModel.UserLoginId, string.Empty);
            var authCallBack = new AuthenticationCallback(ViewModel, this, password);
            // A null crypto object and flags of 0 mean the scan is not tied to any key; the local
            // cancellation signal is the one handed to this scan.
            fingerprintManager.Authenticate(null, 0, cancellationSignal, authCallBack, null);
        }

        private void SetFont()
        {
            var font = Typeface.CreateFromAsset(
                Android.App.Application.Context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");
            FindViewById<AppCompatCheckBox>(Resource.Id.checkRememberMe).SetTypeface(font, TypefaceStyle.Normal);
            FindViewById<TextInputEditText>(Resource.Id.txtEmail).SetTypeface(font, TypefaceStyle.Normal);

            var usenameInputLayout = FindViewById<TextInputLayout>(Resource.Id.txtRememberMe);
            usenameInputLayout.Typeface = font;

            var passwordInputLayout = FindViewById<TextInputLayout>(Resource.Id.txtPasswordLayout);
            passwordInputLayout.Typeface = font;

            FindViewById<Button>(Resource.Id.btnLogin).SetTypeface(font, TypefaceStyle.Normal);
        }
    }

    /// <summary>
    /// Receives fingerprint results for LoginView and holds the password that was read from
    /// preferences when the scan started.
    /// </summary>
    class AuthenticationCallback : FingerprintManagerCompat.AuthenticationCallback
    {
        LoginViewModel ViewModel;
        private Activity loginActivity;
        private string password;
        public AuthenticationCallback(LoginViewModel loginViewModel, Activity activity, string password)
        {
            ViewModel = loginViewModel;
            loginActivity = activity;
            this.password = password;
        }
        public override void OnAuthenticationSucceeded(FingerprintManagerCompat.AuthenticationResult result)
        {
            base.OnAuthenticationSucceeded(result);
            // Both values must be non-empty. For example, with UserLoginId "user1" and no stored
            // entry, the password is empty and no login is attempted.
            if (!string.IsNullOrEmpty(ViewModel.UserLoginId) && !string.IsNullOrEmpty(password))
            {
                ViewModel.Password = password;
                ViewModel.Username = ViewModel.UserLoginId;
                // Runs the same login command as the sign-in button, using the credentials just
                // copied into the view model.
                ViewModel.LoginCommand.ExecuteAsync();
            }
        }

        public override void OnAuthenticationFailed()
        {
            base.OnAuthenticationFailed();
            // Android calls this for each unrecognised finger while the scan keeps running, so the
            // user can try again.
            Toast.MakeText(loginActivity, "Fingerprint not registered", ToastLength.Short).Show();
        }
    }
}
