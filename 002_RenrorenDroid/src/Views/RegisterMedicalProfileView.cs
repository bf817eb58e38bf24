/*
 * Android portrait activity that hosts a multi-step medical profile registration, bound to its
 * view model through MvvmCross. On a fresh launch it asks the view model to start the first step.
 * Fragment transactions get slide animations. Back presses dismiss an open tooltip on the current
 * step before leaving that step.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Renroren.ViewModels;
using Android.Views;
using Android.Content;

namespace Renroren.Droid.Views
{
    [Activity(ResizeableActivity = true, Theme = "@style/AppTheme.Forms", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.StateAlwaysHidden)]  
    public class RegisterMedicalProfileView : MvvmCross.Droid.Support.V7.AppCompat.MvxAppCompatActivity<RegisterMedicalProfileViewModel>
    {
        public void OnBeforeFragmentChanging(Android.App.Fragment fragmentInfo,
                                                     Android.Support.V4.App.FragmentTransaction transaction)
        {
            // The first pair animates forward navigation sliding left, and the second pair
            // animates popping back, sliding right.
            transaction.SetCustomAnimations(
                Resource.Animation.fragment_slide_left_enter,
                Resource.Animation.fragment_slide_left_exit,
                Resource.Animation.fragment_slide_right_enter,
                Resource.Animation.fragment_slide_right_exit);
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Android requires window features to be requested before content is set, so this must
            // stay ahead of SetContentView.
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.RegisterMedicalProfileView);
            // A non-null bundle means the activity is being recreated with saved state, so
            // starting the first step again is skipped.
            if(bundle == null)
            {
                ViewModel.StartFirstStep();
            }
        }

        public void OnBackPressed()
        {
            // The first fragment in the manager's list is taken as the visible step.
            var current = this.SupportFragmentManager.Fragments[0];
            if(current is RegisterMedicalProfileStep1Fragment)
            {
                var step = ((RegisterMedicalProfileStep1Fragment)current);
                // On step 1, back closes the tooltips first, and only a second press with none
                // visible closes the whole view.
                if(step.ViewModel.AreAnyTooltipsVisible)
                {
                    step.ViewModel.CloseTooltipsCommand.Execute();
                }
                else
                {
                    ViewModel.CloseViewCommand.Execute();
                }
            }
            else if (current is RegisterMedicalProfileStep2Fragment)
            {
                var step = ((RegisterMedicalProfileStep2Fragment)current);
                // On step 2, back hides the dependants tooltip if shown, otherwise it falls
                // through to default back navigation.
                if (step.ViewModel.IsDependantsTooltipVisible)
                {
                    step.ViewModel.ToggleDependantsTooltipCommand.Execute();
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
    }
}
