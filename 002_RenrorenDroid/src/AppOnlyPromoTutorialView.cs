/*
 * Portrait-locked MvvmCross activity that shows the AppOnlyPromoTutorialView layout with no title
 * bar, its view model supplied by the framework.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Renroren.ViewModels.AppOnlyPromo;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views;

namespace Renroren.Droid
{
    [Activity(Theme = "@style/AppTheme.Forms", NoHistory = false, ResizeableActivity = true, ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.StateAlwaysHidden)]
    public class AppOnlyPromoTutorialView : MvxActivity<AppOnlyPromoTutorialViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Android only accepts window features before content is set, so this call has to stay
            // ahead of SetContentView.
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.AppOnlyPromoTutorialView);
        }
    }
}
