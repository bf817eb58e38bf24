/*
 * Shows a screen that binds a busy HUD to the view model's IsBusy flag and sets a font loaded from
 * the app assets on the view-prescription button.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Renroren.Droid.Controls;
using Renroren.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V7.AppCompat;
using Xamarin.Essentials;

using Button = Android.Widget.Button;

namespace Renroren.Droid.Views
{
    [Activity(Theme = "@style/AppTheme.Forms", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.StateAlwaysHidden, ResizeableActivity = true)]
    public class ViewScriptView : MvxAppCompatActivity<ViewScriptViewModel>
    {
        /// <summary>
        /// Created in OnCreate before the binding set is applied, since the binding targets this
        /// instance.
        /// </summary>
        protected BindableHud BindableHud { get; set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.ViewScriptView);

            // Configure Hud
            BindableHud = new BindableHud(this);
            var set = this.CreateBindingSet<ViewScriptView, ViewScriptViewModel>();
            set.Bind(BindableHud).For(b => b.Visible).To(vm => vm.IsBusy);
            set.Apply();

            // Loaded from the application's assets each time the activity is created; the path
            // must match a bundled font file, or loading fails.
            Typeface typeFaceView = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");

            FindViewById<Button>(Resource.Id.viewPrescriptionBtn).SetTypeface(typeFaceView, TypefaceStyle.Normal);
        }
    }
}
