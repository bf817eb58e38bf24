/*
 * Fragment shown in the content frame of the GlobalNavigationViewModel host, listing shop
 * subcategories in an MvxRecyclerView with divider lines. It is not put on the back stack, and
 * while creating its view it hides the host activity's filter section.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Views;
using Renroren.Droid.Views;
using Renroren.ViewModels;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Binding.BindingContext;
using MvvmCross;
using Android.Widget;
using MvvmCross.Droid.Support.V7.RecyclerView;
using Renroren.Droid.Controls;
using Android.Support.V7.Widget;

namespace Renroren.Droid.Views
{
    /// <summary>
    /// Register gives the class a fixed Java name, so Android can locate it under that name.
    /// </summary>
    [Register("renroren.droid.views.ShopOnlineSubCategory")]
    [MvxFragmentPresentation(typeof(GlobalNavigationViewModel), Resource.Id.content_frame, AddToBackStack = false, PopBackStack = MvxPopBackStack.AllViewModels)]
    public class ShopOnlineSubCategory : BaseFragment<ShopOnlineSubCategoryViewModel>
    {
        SimpleDividerItemDecoration _itemDecoration;

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // Inflates the layout and applies the MvvmCross bindings it declares against this
            // fragment's view model.
            var view = this.BindingInflate(Resource.Layout.ShopOnlineSubCategoryView, null);
            var listView = view.FindViewById<MvxRecyclerView>(Resource.Id.shoppingSubCategoryListView);
            _itemDecoration = new SimpleDividerItemDecoration(Activity.ApplicationContext);
            listView.AddItemDecoration(_itemDecoration);
            // Activity.FindViewById searches the host activity's layout, so filterSection must
            // exist there.
            Activity.FindViewById<RelativeLayout>(Resource.Id.filterSection).Visibility = Android.Views.ViewStates.Gone;
            return view;
        }
    }

}
