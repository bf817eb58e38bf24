/*
 * Android activity for the registration screen of its view model. It shows a progress overlay
 * driven by the view model's busy state and message, and it passes taps on the terms link to the
 * view model's terms command. OnCreate inflates the layout first, then applies the bindings, then
 * attaches the click handler.
 */
using Android.App;
using Android.Widget;
using MvvmCross.Droid.Support.V7.AppCompat;
using Renroren.Droid.Controls;
using Android.Support.V4.Widget;
using Android.Content.PM;
using MvvmCross.Binding.BindingContext;
using Renroren.ViewModels;
using Android.Graphics;
using Android.Content;
using Android.Views;
using Android.Util;
using MvvmCross.ViewModels;
using MvvmCross.Droid.Support.V4;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using MvvmCross.Plugin.Messenger;
using Android.Runtime;

namespace Renroren.Droid.Views
{
    /// <summary>
    /// The screen is locked to portrait, and the soft keyboard stays hidden when it opens.
    /// </summary>
    [Activity(Theme = "@style/AppTheme.Forms", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.StateAlwaysHidden, ResizeableActivity = true)]
    public class NewRegistrationNonCCMemberView : MvxAppCompatActivity<NewRegistrationNonCCMemberViewModel>
    {
        protected Renroren.Droid.Controls.BindableHud BindableHud { get; set; } 
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
      
            // Android requires this call before SetContentView and throws if it comes after.
            this.RequestWindowFeature(WindowFeatures.NoTitle);
            this.SetContentView(Resource.Layout.NewRegistrationNonCCMemberView);

            BindableHud = new BindableHud(this);
            var set = this.CreateBindingSet<NewRegistrationNonCCMemberView, NewRegistrationNonCCMemberViewModel>();

            set.Bind(BindableHud)
                .For(b => b.Message)
                .To(vm => vm.BusyMessage);

            set.Bind(BindableHud)
                .For(b => b.Visible)
                .To(vm => vm.IsBusy);

            // Until Apply runs, changes to BusyMessage and IsBusy do not reach the overlay.
            set.Apply();

            // If the layout lacks this id, FindViewById returns null and the next line throws.
            var button_ReviewTermsConditions = FindViewById<RenrorenUnderlinedTextView>(Resource.Id.button_ReviewTermsConditions);
            button_ReviewTermsConditions.Click += (e, o) =>
            {
                // The handler ignores its sender and event arguments and runs the command without
                // a parameter.
                ViewModel.TermsAndConditionsCommand.Execute();
            };

        }

    }
}
