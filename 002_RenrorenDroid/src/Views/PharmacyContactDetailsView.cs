/*
 * Android screen for a pharmacy's contact details, run by MvvmCross with
 * PharmacyContactDetailsViewModel. OnCreate drops the title bar, inflates the layout, then ties a
 * BindableHud's visibility to the view model's IsBusy flag.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Renroren.ViewModels;
using Renroren.Droid.Controls;
using MvvmCross.Platforms.Android.Views;
using Android.Content.PM;
using Android.Graphics;
using MvvmCross.Binding.BindingContext;

namespace Renroren.Droid.Views
{
    /// <summary>
    /// Portrait only; the soft keyboard starts hidden and resizes the window instead of covering
    /// it.
    /// </summary>
    [Activity(Theme = "@style/AppTheme.Forms", WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateAlwaysHidden, ScreenOrientation = ScreenOrientation.Portrait, ResizeableActivity = true)]
    public class PharmacyContactDetailsView : MvxActivity<PharmacyContactDetailsViewModel>
    {
        protected BindableHud BindableHud { get; set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Android needs window features requested before SetContentView adds content, so this
            // call must stay above the next line.
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.pharmacy_contact_details_view);
            BindableHud = new BindableHud(this);
            var set = this.CreateBindingSet<PharmacyContactDetailsView, PharmacyContactDetailsViewModel>();
            set.Bind(BindableHud).For(b => b.Visible).To(vm => vm.IsBusy);
            // Bindings declared on the set take effect only once Apply runs.
            set.Apply();

            // Create fonts
            var font = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");
        }
    }
}
