/*
 * Shows the view model's Heading and Message in a transparent, dialog-themed activity with a close
 * button that runs DismissCommand. The button's typeface is loaded from the app's font asset each
 * time the view is created.
 */
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views;
using Renroren.ViewModels;

namespace Renroren.Droid.Views
{
    [Activity(Theme = "@style/DialogTheme.Transparent",
    WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateAlwaysHidden,
    ResizeableActivity = true)]
    public class SuccessView : MvxActivity<SuccessViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.success_alert_view);

            var set = this.CreateBindingSet<SuccessView, SuccessViewModel>();
            // With no For, each TextView binds through its default property, Text.
            set.Bind(FindViewById<TextView>(Resource.Id.heading)).To(vm => vm.Heading);
            set.Bind(FindViewById<TextView>(Resource.Id.message)).To(vm => vm.Message);
            set.Apply();

            Button closeButton = FindViewById<Button>(Resource.Id.close_view);
            // CreateFromAsset throws when the font file is not in the assets, which would end
            // OnCreate before the close handler is attached.
            Typeface tf = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");
            closeButton.SetTypeface(tf, TypefaceStyle.Normal);
            closeButton.Click += delegate
            {
                ViewModel.DismissCommand.Execute();
            };
        }
    }
}
