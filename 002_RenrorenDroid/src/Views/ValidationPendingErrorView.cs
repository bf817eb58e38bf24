/*
 * Shows a title-less activity with a transparent dialog theme for the validation-pending error,
 * and applies the app font to its try-again button.
 */
using Android.App;
using Android.OS;
using Android.Views;
using MvvmCross.Platforms.Android.Views;
using Android.Content.PM;
using Android.Graphics;
using Android.Widget;
using Android.Content;

namespace Renroren.Droid.Views
{
    [Activity(Theme = "@style/DialogTheme.Transparent", WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateAlwaysHidden, ResizeableActivity = true)]
    public class ValidationPendingErrorView : MvxActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // This must come before SetContentView, since Android refuses feature requests once
            // content is set.
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.validation_pending_error_view);

            // Create font
            var font = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");

            // Set fonts
            FindViewById<Button>(Resource.Id.validationPending_try_again_button).SetTypeface(font, TypefaceStyle.Normal);
        }
    }
}
