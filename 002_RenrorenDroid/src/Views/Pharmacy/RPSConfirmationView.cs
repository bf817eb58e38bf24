/*
 * Portrait-only confirmation screen for RPSConfirmationViewModel that inflates its layout without
 * a title bar. It shows a progress HUD while the view model reports that it is busy. Its click
 * handlers play a fade-zoom-out animation on the Yes or No button.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Renroren.Droid.Controls;
using Renroren.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views;

namespace Renroren.Droid.Views.Pharmacy
{
    [Activity(
	ResizeableActivity = true,
        Theme = "@style/AppTheme.Forms",
        ScreenOrientation = ScreenOrientation.Portrait,
        WindowSoftInputMode = SoftInput.StateHidden | SoftInput.AdjustResize)]
    public class RPSConfirmationView : MvxActivity<RPSConfirmationViewModel>
    {
        RadioButton _noRadioButton;
        RadioButton _yesRadioButton;

        protected BindableHud BindableHud { get; set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            base.RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.RPSConfirmationLayout);

            // The HUD must exist before the binding set refers to it. Apply then links the HUD's
            // Visible property to IsBusy, so it appears and hides as IsBusy changes.
            BindableHud = new BindableHud(this);

            var set = this.CreateBindingSet<RPSConfirmationView, RPSConfirmationViewModel>();
            set.Bind(BindableHud).For(b => b.Visible).To(vm => vm.IsBusy);
            set.Apply();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        private void ButtonNo_Click(object sender, EventArgs e)
        {
            // A new animation instance is loaded on each click, so each press plays it from the
            // start.
            var zoomOut = AnimationUtils.LoadAnimation(Application.Context, Resource.Animation.FadeZoomOutAnimation);
            _noRadioButton.StartAnimation(zoomOut);
        }

        private void ButtonYes_Click(object sender, EventArgs e)
        {
            var zoomOut = AnimationUtils.LoadAnimation(Application.Context, Resource.Animation.FadeZoomOutAnimation);
            _yesRadioButton.StartAnimation(zoomOut);
        }
    }
}
