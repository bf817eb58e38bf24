/*
 * Shows the payment selection screen, which only inflates its layout and binds a progress
 * overlay's visibility to the view model's IsBusy.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Renroren.Droid.Controls;
using Renroren.ViewModels.BillPayments;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views;

namespace Renroren.Droid.Views.BillPayments
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait,Theme = "@style/AppTheme.Forms", ResizeableActivity = true, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateAlwaysHidden)]
    public class SelectPaymentView : MvxActivity<SelectPaymentViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.SelectPaymentView);

            // The overlay is created for this activity after the content view is set, so it can
            // cover the inflated layout.
            BindableHud _HudView = new BindableHud(this);

            var set = this.CreateBindingSet<SelectPaymentView, SelectPaymentViewModel>();
            set.Bind(_HudView).For(b => b.Visible).To(vm => vm.IsBusy);
            // Apply activates the binding, and without it the overlay would not follow IsBusy.
            set.Apply();
        }
    }
}
