/*
 * A portrait MvvmCross activity for the password reset code step. It binds a progress HUD to the
 * view model's IsBusy flag. It also listens on the MvvmCross messenger for
 * RefreshResetPasswordOTPView messages. Each message shows a custom top toast, with a cancel icon
 * when ViewModel.IsRequestSuccessful is false and a checkmark otherwise. The subscription made in
 * OnCreate is released in OnDestroy.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Renroren.Droid.Controls;
using Renroren.Models.AppOnlyDeals;
using Renroren.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Platforms.Android.Views;

namespace Renroren.Droid.Views
{
    [Activity(ResizeableActivity = true, Theme = "@style/AppTheme.Forms", WindowSoftInputMode = SoftInput.StateAlwaysHidden | SoftInput.AdjustPan, ScreenOrientation = ScreenOrientation.Portrait)]
    public class ResetPasswordOtpView : MvxActivity<ResetPasswordOtpViewModel>
    {

        IMvxMessenger _messenger;
        /// <summary>
        /// The subscription lasts only while this token is held, and OnDestroy hands it back to the
        /// messenger.
        /// </summary>
        MvxSubscriptionToken _token;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.activity_resetpasswordotpview);
            // The HUD is shown or hidden by the binding below, following vm.IsBusy.
            var progress = new BindableHud(this);
            _messenger = MvvmCross.Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // SubscribeOnMainThread delivers messages on the UI thread, so OnRefreshView can build
            // and show views directly.
            _token = _messenger.SubscribeOnMainThread<RefreshResetPasswordOTPView>(OnRefreshView);
            var set = this.CreateBindingSet<ResetPasswordOtpView, ResetPasswordOtpViewModel>();
            set.Bind(progress).For(b => b.Visible).To(vm => vm.IsBusy);
            set.Apply();
        }

        /// <summary>
        /// Reads the outcome from the view model rather than the message; the message only signals
        /// that the view should refresh.
        /// </summary>
        void OnRefreshView(RefreshResetPasswordOTPView message)
        {
            if (!ViewModel.IsRequestSuccessful)
            {
                ShowErrorMessage();
                return;
            }
            ShowSuccessMessage();
        }

        private void ShowErrorMessage()
        {
            var view = LayoutInflater.Inflate(Resource.Layout.customtoast, null);
            var toastimage = view.FindViewById<ImageView>(Resource.Id.toastimage);
            var toasttext = view.FindViewById<Renroren.Droid.Controls.RenrorenTextView>(Resource.Id.toasttext);
            toastimage.SetImageResource(Resource.Drawable.cancel);
            toasttext.Text = ViewModel.ErrorMessage;
            Toast toast = new Toast(this) { Duration = ToastLength.Long, View = view };
            // Pins the toast to the top at full width, offset 10 horizontally and 0 vertically.
            toast.SetGravity(GravityFlags.Top | GravityFlags.FillHorizontal, 10, 0);
            toast.Show();
        }


        /// <summary>
        /// Differs from ShowErrorMessage only in the checkmark icon; the text comes from the same
        /// ViewModel.ErrorMessage property.
        /// </summary>
        private void ShowSuccessMessage()
        {
            var view = LayoutInflater.Inflate(Resource.Layout.customtoast, null);
            var toastimage = view.FindViewById<ImageView>(Resource.Id.toastimage);
            var toasttext = view.FindViewById<Renroren.Droid.Controls.RenrorenTextView>(Resource.Id.toasttext);
            toastimage.SetImageResource(Resource.Drawable.checkmark);
            toasttext.Text = ViewModel.ErrorMessage;
            Toast toast = new Toast(this) { Duration = ToastLength.Long, View = view };
            toast.SetGravity(GravityFlags.Top | GravityFlags.FillHorizontal, 10, 0);
            toast.Show();
        }

        /// <summary>
        /// Releases the OnCreate subscription, so later messages no longer reach this destroyed
        /// activity.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            _messenger.Unsubscribe<RefreshResetPasswordOTPView>(_token);
        }


    }
}
