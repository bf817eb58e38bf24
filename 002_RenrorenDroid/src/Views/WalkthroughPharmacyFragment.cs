/*
 * First walkthrough page: inflates its bound pharmacy layout and, before the base class's
 * post-layout code runs, names its scroll view for the padding trim.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Renroren.ViewModels;

namespace Renroren.Droid.Views
{
    [Register("renroren.droid.views.WalkthroughPharmacyFragment")]
    public class WalkthroughPharmacyFragment : WalkthroughBaseFragment<WalkthroughPharmacyViewModel>
    {
        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.view_walkthrough_pharmacy, null);
            // Only this page animates straight after creation, as it is the page shown first.
            AnimateOnFirstRun = true;
            ScrollViewId = Resource.Id.pharmacyScroll;
            return view;
        }
    }
}
