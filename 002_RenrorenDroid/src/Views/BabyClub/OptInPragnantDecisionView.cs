/*
 * Shows the pregnancy decision layout as a portrait MvvmCross activity with no title bar; any
 * interaction is left to the layout and OptInPragnantDecisionViewModel.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Renroren.Droid.Controls;
using Renroren.ViewModels.BabyClub;
using MvvmCross.Platforms.Android.Views;

namespace Renroren.Droid.Views.BabyClub
{
    [Activity(ResizeableActivity = true, Theme = "@style/AppTheme.Forms", WindowSoftInputMode = SoftInput.StateAlwaysHidden | SoftInput.AdjustPan, ScreenOrientation = ScreenOrientation.Portrait)]
    public class OptInPragnantDecisionView : MvxActivity<OptInPragnantDecisionViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Requested before SetContentView, which is the order Android requires for window
            // features.
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.activity_optinpragnantdecisionview);
        }
    }
}
