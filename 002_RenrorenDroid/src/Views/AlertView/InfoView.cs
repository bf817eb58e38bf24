/*
 * Shows an untitled, dialog-styled information screen from the info_alert_view layout, bound to
 * InfoViewModel through the MvvmCross activity base, and gives its close button a font from the
 * app assets.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Renroren.Droid.Controls;
using MvvmCross.Commands;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace Renroren.Droid.Views.AlertView
{
    [Activity(Theme = "@style/DialogTheme.Transparent",
    WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateAlwaysHidden,
    ResizeableActivity = true)]
    public class InfoView :MvvmCross.Platforms.Android.Views.MvxActivity<Renroren.ViewModels.AlertViewModel.InfoViewModel>
    {
        #region #1. Available Variables
       
        #endregion
        #region #2. Override Methods

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);


            // The title feature is requested before SetContentView, which Android requires for
            // window features.
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.info_alert_view);


            // FindViewById returns null if the layout has no close_view id, so the font call below
            // relies on that id existing.
            Button closeButton = FindViewById<Button>(Resource.Id.close_view);
            Typeface tf = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");
            closeButton.SetTypeface(tf, TypefaceStyle.Normal);


        }

        #endregion
        #region #3. Helper Classes

        #endregion
    }
}
