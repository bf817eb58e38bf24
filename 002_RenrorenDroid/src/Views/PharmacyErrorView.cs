/*
 * Shows a title-less activity with a transparent dialog theme and the PharmacyErrorView layout,
 * then restyles its single button with a font loaded from the app's assets.
 */
using Android.App;
using Android.App.Admin;
using Android.OS;
using Android.Widget;

using MvvmCross.Platforms.Android.Views;
using Android.Views;
using Android.Content;
using Android.Graphics;

namespace Renroren.Droid.Views
{
    [Activity(Theme = "@style/DialogTheme.Transparent", ResizeableActivity = true, WindowSoftInputMode = SoftInput.StateAlwaysHidden | SoftInput.AdjustResize)]
    public class PharmacyErrorView : MvxActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.PharmacyErrorView);

            // The typeface is read from the asset file each time the activity is created, and only
            // the one button gets it.
            var tfButton = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");
            FindViewById<Button>(Resource.Id.button).SetTypeface(tfButton, TypefaceStyle.Normal);
        }
    }
}
