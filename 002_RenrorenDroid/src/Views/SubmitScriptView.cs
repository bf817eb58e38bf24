/*
 * Hosts the script-submission steps in a single-top, portrait activity with no title bar, swapping
 * step fragments in its layout with slide animations. On first creation it starts step 1 through
 * the view model. Back presses close the whole view from step 1. On step 2 they close any open
 * tooltips before navigating back, and elsewhere they use normal back navigation.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using MvvmCross.Droid.Support.V7.AppCompat;
using Renroren.ViewModels;
using Android.Views;
using Android.Content;

namespace Renroren.Droid.Views
{
    [Activity(ResizeableActivity = true, Theme = "@style/AppTheme.Forms", LaunchMode = LaunchMode.SingleTop, ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateAlwaysHidden)]  
    public class SubmitScriptView : MvvmCross.Droid.Support.V7.AppCompat.MvxAppCompatActivity<SubmitScriptViewModel>
    {
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Forwards permission results to the permissions plugin so its pending requests can
            // complete; the base activity method is not called.
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public void OnBeforeFragmentChanging(MvvmCross.Platforms.Android.Presenters.Attributes.MvxFragmentPresentationAttribute fragmentInfo,
                                                     Android.Support.V4.App.FragmentTransaction transaction)
        {
            // Every fragment transaction gets the same animations: forward moves use the first two
            // and pops use the last two.
            transaction.SetCustomAnimations(
                Resource.Animation.fragment_slide_left_enter,
                Resource.Animation.fragment_slide_left_exit,
                Resource.Animation.fragment_slide_right_enter,
                Resource.Animation.fragment_slide_right_exit);
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.SubmitScriptView);
            // Skipped when the activity is restored from saved state, so step 1 is not started
            // over the restored fragments.
            if (bundle == null)
            {
                ViewModel.StartStep1(); 
            }
        }

        public override void OnBackPressed()
        {
            var current = this.SupportFragmentManager.Fragments[0];
            // The comparison matches exact types only, so a subclass of either step fragment falls
            // through to the default branch.
            if(current.GetType().Equals(typeof(SubmitScriptStep1Fragment)))
            {
                ViewModel.CloseViewCommand.Execute();
            }
            else if(current.GetType().Equals(typeof(SubmitScriptStep2Fragment)))
            {
                var step = ((SubmitScriptStep2Fragment)current);
                if(step.ViewModel.AreAnyTooltipsVisible)
                {
                    step.ViewModel.CloseTooltipsCommand.Execute();
                }
                else
                {
                    base.OnBackPressed();
                }
            }
            else
            {
                base.OnBackPressed();
            }

        }

        protected void ShowFragment(string tag, int contentId, Bundle bundle, bool forceAddToBackStack = false, bool forceReplaceFragment = false)
        {
            ShowFragment(tag, contentId, bundle, forceAddToBackStack, true);
        }
    }
}
