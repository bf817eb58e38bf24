/*
 * Reset-password activity that binds a busy overlay to IsBusy and listens for
 * RefreshResetPasswordView messages through the MvvmCross messenger. Each message is handled on
 * the main thread, where IsRequestSuccessful chooses between an error icon and a green tick.
 * Either way a custom toast shows the view model's ErrorMessage text at the top of the screen. The
 * subscription made in OnCreate is removed in OnDestroy, so messages stop reaching the activity
 * once it is destroyed.
 */
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Renroren.Droid.Controls;
using Renroren.Models.AppOnlyDeals;
using Renroren.ViewModels;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Plugin.Messenger;

namespace Renroren.Droid.Views
{
    [Activity(
       ResizeableActivity = true,
       Theme = "@style/AppTheme.Forms",
       ScreenOrientation =ScreenOrientation.Portrait,
       WindowSoftInputMode = SoftInput.StateAlwaysHidden | SoftInput.AdjustPan
    )]
    public class ResetPasswordDetailsView : MvxActivity<ResetPasswordViewModel>
    {
        private IMvxMessenger _messenger;
        /// <summary>
        /// Holding the token in a field keeps the subscription alive until OnDestroy passes it back
        /// to Unsubscribe.
        /// </summary>
        private MvxSubscriptionToken _token;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.view_resetaccountdetails);
            var bindableHud = new BindableHud(this);
            _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // Delivery is moved to the UI thread, which the toast and view inflation in the
            // handlers need.
            _token = _messenger.SubscribeOnMainThread<RefreshResetPasswordView>(OnRefreshView);

            var bindingSet = this.CreateBindingSet<ResetPasswordDetailsView, ResetPasswordViewModel>();
            bindingSet.Bind(bindableHud).For(b => b.Visible).To(vm => vm.IsBusy);
            bindingSet.Apply();
        }

        private void OnRefreshView(RefreshResetPasswordView message)
        {
            // A false IsRequestSuccessful leads to the error toast; true leads to the success
            // toast.
            if (!ViewModel.IsRequestSuccessful)
            {
                ShowErrorMessage();
            }
            else
            {
                ShowSuccessMessage();
            }
        }

        private void ShowErrorMessage()
        {
            // Inflated without a parent because the view becomes the toast's content rather than
            // part of this screen's layout.
            View view = this.LayoutInflater.Inflate(Resource.Layout.view_custom_toast, null);
            ImageView imgToastIcon = view.FindViewById<ImageView>(Resource.Id.imgToastIcon);
            RenrorenTextView txtToastMessage = view.FindViewById<RenrorenTextView>(Resource.Id.txtToastMessage);
            imgToastIcon.SetImageResource(Resource.Drawable.ic_toastmessage_error);
            txtToastMessage.Text = ViewModel.ErrorMessage;
            Toast toast = new Toast(this)
            {
                Duration = ToastLength.Long,
                View = view
            };
            // FillHorizontal stretches the toast across the screen width, and with Top it sits at
            // the upper edge, offset 10 horizontally and 0 vertically.
            toast.SetGravity(GravityFlags.FillHorizontal | GravityFlags.Top, 10, 0);
            toast.Show();
        }
        private void ShowSuccessMessage()
        {
            View view = this.LayoutInflater.Inflate(Resource.Layout.view_custom_toast, null);
            ImageView imgToastIcon = view.FindViewById<ImageView>(Resource.Id.imgToastIcon);
            RenrorenTextView txtToastMessage = view.FindViewById<RenrorenTextView>(Resource.Id.txtToastMessage);
            imgToastIcon.SetImageResource(Resource.Drawable.ic_tick_green);
            // The success toast also reads ErrorMessage, so that property carries the text for
            // both outcomes.
            txtToastMessage.Text = ViewModel.ErrorMessage;
            Toast toast = new Toast(this)
            {
                Duration = ToastLength.Long,
                View = view
            };
            toast.SetGravity(GravityFlags.FillHorizontal | GravityFlags.Top, 10, 0);
            toast.Show();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Removes this activity's handler using the token saved in OnCreate; it relies on
            // OnCreate having set both fields.
            _messenger.Unsubscribe<RefreshResetPasswordView>(_token);
        }
    }
}
