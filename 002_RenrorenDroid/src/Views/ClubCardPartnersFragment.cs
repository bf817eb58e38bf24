/*
 * Shows club card partner content in a WebView inside the global navigation host's content frame,
 * with JavaScript enabled and link navigation handled by the rewards fragment's WebView client. It
 * also hides the toolbar's first button and binds a busy indicator to the view model's busy flag
 * and message.
 */
using Android.OS;
using Android.Runtime;
using Android.Webkit;
using Android.Widget;
using Renroren.Droid.Controls;
using Renroren.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Views;

namespace Renroren.Droid.Views
{
    /// <summary>
    /// Because the fragment is not added to the back stack, back navigation does not return to it.
    /// </summary>
    [MvxFragmentPresentation(typeof(GlobalNavigationViewModel), Resource.Id.content_frame,
        addToBackStack: false, popBackStackImmediateFlag: MvxPopBackStack.Inclusive)]
    [Register("renroren.droid.views.ClubCardPartnersFragment")]
    public class ClubCardPartnersFragment : BaseFragment<ClubCardPartnersViewModel>
    {
        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.fragment_myclubcard_partners, null);

            WebView webView = view.FindViewById<WebView>(Resource.Id.webclubcardpartners);
            webView.Settings.JavaScriptEnabled = true;
            webView.SetWebViewClient(new MyClubCardRewardsFragment.HelloWebViewClient());
            webView.LoadUrl("https://www.xamarin.com/university");

            var helpBtn1 = Activity.FindViewById<RelativeLayout>(Resource.Id.toolbarButton1);
            helpBtn1.Visibility = Android.Views.ViewStates.Gone;

            // The HUD is created before the binding set so that the bindings below target this
            // instance.
            BindableHud = new BindableHud(Activity);

            var set = this.CreateBindingSet<ClubCardPartnersFragment, ClubCardPartnersViewModel>();
            set.Bind(BindableHud).For(b => b.Visible).To(vm => vm.IsBusy);
            set.Bind(BindableHud).For(b => b.Message).To(vm => vm.BusyMessage);
            set.Apply();

            return view;
        }


    }
}
