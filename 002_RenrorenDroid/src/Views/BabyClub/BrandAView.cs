/*
 * Shows a screen for BrandAViewModel with no title bar, locked to portrait, with a window that
 * resizes for a soft keyboard that starts hidden; it only inflates the BrandAView layout.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Renroren.ViewModels.BabyClub;
using MvvmCross.Platforms.Android.Views;

namespace Renroren.Droid.Views.BabyClub
{
    [Activity(Theme = "@style/AppTheme.Forms", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden, ResizeableActivity = true)]
    public class BrandAView : MvxActivity<BrandAViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.BrandAView);
        }
    }
}
