/*
 * Shows a fixed placeholder layout for NotImplementedViewModel in a portrait, title-less activity;
 * it binds nothing and handles no input of its own.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using MvvmCross.Platforms.Android.Views;
using Renroren.ViewModels;

namespace Renroren.Droid.Views
{
    [Activity(ResizeableActivity = true, Theme = "@style/AppTheme.Forms", WindowSoftInputMode = SoftInput.StateAlwaysHidden | SoftInput.AdjustPan, ScreenOrientation = ScreenOrientation.Portrait)]
    public class NotImplementedView : MvxActivity<NotImplementedViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // NoTitle must be requested before SetContentView adds content.
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.not_implemented_view);
        }
    }
}
