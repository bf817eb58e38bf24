/*
 * Hosts the NewRegistrationNonCCMemberNonSA layout in a portrait, title-less activity. A
 * BindableHud overlay takes its text from the view model's BusyMessage and its visibility from
 * IsBusy. A tap on the underlined terms view runs TermsAndConditionsCommand. The layout is set
 * before FindViewById, which finds no view without it.
 */
using Android.App;
using Android.Content.PM;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V7.AppCompat;
using Renroren.Droid.Controls;
using Renroren.ViewModels;

namespace Renroren.Droid.Views
{
    [Activity(Theme = "@style/AppTheme.Forms", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.StateAlwaysHidden, ResizeableActivity = true)]
    public class NewRegistrationNonCCMemberNonSAView : MvxAppCompatActivity<NewRegistrationNonCCMemberNonSAViewModel>
    {
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);

            // Window features must be requested before SetContentView; Android throws once content
            // has been added.
            this.RequestWindowFeature(WindowFeatures.NoTitle);
            this.SetContentView(Resource.Layout.NewRegistrationNonCCMemberNonSAView);
            var bindableHud = new BindableHud(this);

            var set = this.CreateBindingSet<NewRegistrationNonCCMemberNonSAView, NewRegistrationNonCCMemberNonSAViewModel>();

            set.Bind(bindableHud)
                .For(b => b.Message)
                .To(vm => vm.BusyMessage);

            set.Bind(bindableHud)
                .For(b => b.Visible)
                .To(vm => vm.IsBusy);

            // Apply creates both bindings; without it the overlay never follows the view model.
            set.Apply();

            var button_ReviewTermsConditions = FindViewById<RenrorenUnderlinedTextView>(Resource.Id.button_ReviewTermsConditions);
            button_ReviewTermsConditions.Click += (e, o) =>
            {
                ViewModel.TermsAndConditionsCommand.Execute();
            };
        }
    }
}
