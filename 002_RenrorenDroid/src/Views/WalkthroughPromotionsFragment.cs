/*
 * Last walkthrough page: inflates its bound promotions layout and names its scroll view for the
 * base class's padding trim.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Renroren.ViewModels;

namespace Renroren.Droid.Views
{
    [Register("renroren.droid.views.WalkthroughPromotionsFragment")]
    public class WalkthroughPromotionsFragment : WalkthroughBaseFragment<WalkthroughPromotionsViewModel>
    {
        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.view_walkthrough_promotions, null);
            // AnimateOnFirstRun stays false, so this page animates only when the pager shows it
            // through SetMenuVisibility.
            ScrollViewId = Resource.Id.promotionsScroll;
            return view;
        }
    }
}
