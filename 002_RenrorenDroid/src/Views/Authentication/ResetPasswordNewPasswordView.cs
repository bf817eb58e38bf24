/*
 * Lets the user set a new password after a reset request and reports the outcome. OnCreate
 * subscribes to RefreshSetNewPasswordView messages on the main thread and binds a progress HUD to
 * the view model's IsBusy. When a message arrives, OnRefreshView reads IsRequestSuccessful and
 * shows either an error or a success toast. On success it also runs
 * ResetPasswordSuccessfullCommand. OnDestroy drops the subscription through the stored token.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Renroren.Droid.Controls;
using Renroren.Models.AppOnlyDeals;
using Renroren.ViewModels;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Plugin.Messenger;

namespace Renroren.Droid.Views.Authentication
{
    [Activity(Theme = "@style/AppTheme.Forms",
                WindowSoftInputMode = SoftInput.AdjustPan | SoftInput.StateAlwaysHidden,
                ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait,
                ResizeableActivity = true)]
    public class ResetPasswordNewPasswordView : MvvmCross.Platforms.Android.Views.MvxActivity<ResetPasswordNewPasswordViewModel>
    {
        #region #1. Available Variables

        /// <summary>
        /// The messenger and token are kept so that OnDestroy can unsubscribe with the same token
        /// taken in OnCreate.
        /// </summary>
        IMvxMessenger _messenger;
        MvxSubscriptionToken _token;
        #endregion

        #region #2. Override Methods

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Create your application here
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.reset_password);
            var progressDialog = new BindableHud(this);
            _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // SubscribeOnMainThread runs the handler on the UI thread, which the toast code in
            // OnRefreshView needs.
            _token = _messenger.SubscribeOnMainThread<RefreshSetNewPasswordView>(OnRefreshView);

            var set = this.CreateBindingSet<ResetPasswordNewPasswordView, ResetPasswordNewPasswordViewModel>();
            // The HUD shows while IsBusy is true and hides when it turns false.
            set.Bind(progressDialog).For(v => v.Visible).To(vm => vm.IsBusy);
            set.Apply();
        }

        private void OnRefreshView(RefreshSetNewPasswordView message)
        {
            // Only false takes the error branch; any other value goes to the success branch.
            if (ViewModel.IsRequestSuccessful == false)
            {
                ShowErrorMessage();
            }
            else
            {
                ShowSuccessMessage();
                ViewModel.ResetPasswordSuccessfullCommand.Execute();
            }
        }

        private void ShowErrorMessage()
        {
            var view = LayoutInflater.Inflate(Resource.Layout.add_money_to_wallet_failed_toast, null);

            var image = view.FindViewById<ImageView>(Resource.Id.add_money_to_wallet_failed_toast_image);
            var text = view.FindViewById<RenrorenTextView>(Resource.Id.add_money_to_wallet_failed_toast_text);
            image.SetImageResource(Resource.Drawable.icon_payment_failed);
            text.Text = ViewModel.ErrorMessage;
           
            Toast t = new Toast(this)
            {
                Duration = ToastLength.Long,
                View = view
            };

            // The toast fills the screen width at the top with a 10-pixel horizontal offset; the
            // success toast uses the same placement.
            t.SetGravity(GravityFlags.FillHorizontal | GravityFlags.Top, 10, 0);
            t.Show();
        }

        private void ShowSuccessMessage()
        {
            var view = LayoutInflater.Inflate(Resource.Layout.add_money_to_wallet_failed_toast, null);

            var image = view.FindViewById<ImageView>(Resource.Id.add_money_to_wallet_failed_toast_image);
            var text = view.FindViewById<RenrorenTextView>(Resource.Id.add_money_to_wallet_failed_toast_text);
            image.SetImageResource(Resource.Drawable.icon_account_verified);
            // The success toast reuses the failed-toast layout with the verified icon, and its
            // text comes from ViewModel.ErrorMessage, so whatever message the view model put there
            // is what appears.
            text.Text = ViewModel.ErrorMessage;

            Toast t = new Toast(this)
            {
                Duration = ToastLength.Long,
                View = view
            };

            t.SetGravity(GravityFlags.FillHorizontal | GravityFlags.Top, 10, 0);
            t.Show();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // After this, RefreshSetNewPasswordView messages no longer reach OnRefreshView.
            _messenger.Unsubscribe<RefreshSetNewPasswordView>(_token);
        }

        #endregion
        #region #3. Helper Classes

        #endregion
    }
}
