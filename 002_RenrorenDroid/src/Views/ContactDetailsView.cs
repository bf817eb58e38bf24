/*
 * Portrait-only activity that shows the additional contact details layout and binds a busy overlay
 * to the view model's IsBusy flag.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Renroren.Droid.Controls;
using Renroren.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views;

namespace Renroren.Droid.Views
{
    [Activity(
        ResizeableActivity = true,
        Theme = "@style/AppTheme.Forms",
        WindowSoftInputMode = SoftInput.StateAlwaysHidden | SoftInput.AdjustResize,
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class ContactDetailsView : MvxActivity<ContactDetailsViewModel>
    {
        protected BindableHud BindableHud { get; set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // This must come before SetContentView, since window features cannot be requested once
            // content has been set.
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.view_additionalcontactDetails);
            BindableHud = new BindableHud(this);

            var bindingSet = this.CreateBindingSet<ContactDetailsView, ContactDetailsViewModel>();
            // After Apply, the hud is shown whenever IsBusy is true and hidden when it turns
            // false.
            bindingSet.Bind(BindableHud).For(b => b.Visible).To(vm => vm.IsBusy);
            bindingSet.Apply();

            var font = Typeface.CreateFromAsset(
                Android.App.Application.Context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");
        }
    }
}
