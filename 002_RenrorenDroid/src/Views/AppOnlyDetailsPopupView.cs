/*
 * Shows a transparent, title-less activity with the deal heading, description and terms text from
 * its view model, plus a busy overlay that appears while the view model reports IsBusy.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Renroren.Droid.Controls;
using Renroren.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views;

namespace Renroren.Droid.Views
{
    [Activity(
        ResizeableActivity = true,
        Theme = "@style/DialogTheme.Transparent",
        WindowSoftInputMode = SoftInput.StateAlwaysHidden | SoftInput.AdjustResize)]
    public class AppOnlyDetailsPopupView : MvxActivity<AppOnlyDetailsPopupViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // The no-title feature has to be requested before SetContentView, because Android
            // rejects window feature requests once content has been added.
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.view_apponlydealspopup);
            var bindableHud = new BindableHud(this);
            var bindingSet = this.CreateBindingSet<AppOnlyDetailsPopupView, AppOnlyDetailsPopupViewModel>();
            // Apply activates this binding, so the overlay follows IsBusy for the life of the
            // activity.
            bindingSet.Bind(bindableHud).For(b => b.Visible).To(vm => vm.IsBusy);
            bindingSet.Apply();
            // These three texts are copied once rather than bound, so later changes to the view
            // model properties do not update the screen.
            FindViewById<RenrorenTextView>(Resource.Id.textDealTitle).Text = ViewModel.BannerHeadingText;
            FindViewById<RenrorenTextView>(Resource.Id.textDealDescription).Text = ViewModel.BannerDescriptionText;
            var t = FindViewById<RenrorenTextView>(Resource.Id.txtTandC);
            t.Text = ViewModel.TermAndConditionText;
        }
    }
}
