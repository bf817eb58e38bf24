/*
 * Shows the promotion step of registration: it inflates the layout, creates a busy overlay and
 * binds its message and visibility to the view model's BusyMessage and IsBusy.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using MvvmCross.Droid.Support.V7.AppCompat;
using Renroren.ViewModels;
using Renroren.Droid.Controls;
using MvvmCross.Binding.BindingContext;
using MvvmCross.ViewModels;
using MvvmCross.Droid.Support.V4;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Content;
using Android.Util;
using MvvmCross.Plugin.Messenger;

namespace Renroren.Droid.Views
{
    [Activity(Theme = "@style/AppTheme.Forms", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.StateAlwaysHidden, ResizeableActivity = true)]
    public class NewRegistrationPromotionView : MvxAppCompatActivity<NewRegistrationPromotionViewModel>
    {

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);

            // The window feature request must come before SetContentView on the same line.
            this.RequestWindowFeature(WindowFeatures.NoTitle);						this.SetContentView(Resource.Layout.NewRegistrationPromotionView);
            // A new overlay is created with this activity as its context each time OnCreate runs.
            var bindableHud = new BindableHud(this);

            var set = this.CreateBindingSet<NewRegistrationPromotionView, NewRegistrationPromotionViewModel>();

            set.Bind(bindableHud)
                .For(b => b.Message)
                .To(vm => vm.BusyMessage);

            set.Bind(bindableHud)
                .For(b => b.Visible)
                .To(vm => vm.IsBusy);

            // Nothing is bound until the set is applied.
            set.Apply();
        }
    }
}
