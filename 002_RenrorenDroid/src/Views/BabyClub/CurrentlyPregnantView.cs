/*
 * Portrait activity for CurrentlyPregnantViewModel whose button starts adding a child as a parent.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Renroren.ViewModels.BabyClub;
using MvvmCross.Platforms.Android.Views;

namespace Renroren.Droid.Views.BabyClub
{
    [Activity(ResizeableActivity = true, Theme = "@style/AppTheme.Forms", WindowSoftInputMode = SoftInput.StateAlwaysHidden | SoftInput.AdjustPan, ScreenOrientation = ScreenOrientation.Portrait)]
    public class CurrentlyPregnantView : MvxActivity<CurrentlyPregnantViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Placed before SetContentView, as Android requires for window features.
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.activity_currentlypregnantview);

            // The handler reads ViewModel when the button is clicked, by which time base.OnCreate
            // has already attached it; the command runs with no parameter.
            FindViewById<Button>(Resource.Id.btn_addChildAsParent).Click += delegate
            {
                ViewModel.AddChildAsParentCommand.Execute();
            };
        }
    }
}
