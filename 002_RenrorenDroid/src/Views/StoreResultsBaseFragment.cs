/*
 * Provides the store result list fragments used as pages of the store locator. The generic base
 * inflates a bound result list layout, adds row dividers and a linear layout manager, and asks its
 * view model for the next page when a scroll listener reports that more should load. The Clinic
 * and Pharmacy classes only fix the view model type. Permission results that reach a fragment are
 * passed to the permissions plugin.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Renroren.Droid.Adapters;
using Renroren.Droid.Controls;
using Renroren.Droid.Helpers;
using Renroren.ViewModels;
using Java.Util;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Plugin.CurrentActivity;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Android.Content;
using Android.Content.PM;

namespace Renroren.Droid.Views
{
    /// <summary>
    /// The Register name gives the class a fixed Java name, so Android can recreate the fragment by
    /// that name.
    /// </summary>
    [Register("renroren.droid.views.StoreResultsClinicFragment")]
    public class StoreResultsClinicFragment : StoreResultsBaseFragment<StoreResultsClinicViewModel>
	{
    }

	public class StoreResultsBaseFragment<T> : MvxFragment<T>
		where T : StoreResultsBaseViewModel
	{
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{            
			// The base result is discarded; the view returned below comes from BindingInflate.
			base.OnCreateView(inflater, container, savedInstanceState);

            // Binding inflation ties the layout's bindings to this fragment's view model. No
            // parent is passed, so the view is returned unattached for the fragment to place.
            var view = this.BindingInflate(Resource.Layout.RetailerSearchFragment, null);

            var storeResultsRecyclerView = view.FindViewById<MvxRecyclerView>(Resource.Id.retailerSearchResults_storeSearchResultsRecylerView);
            storeResultsRecyclerView.Focusable = false;

            storeResultsRecyclerView.AddItemDecoration(new SimpleDividerItemDecoration(Context));
            // Lets the list skip re-measuring itself when items change.
            storeResultsRecyclerView.HasFixedSize = true;

            var layoutManager = new LinearLayoutManager(Activity);
            // The listener and the list share one layout manager, which the listener reads to tell
            // when more should load.
            var infiniteScrollListener = new RecyclerViewOnScrollListener(layoutManager);
            // Each LoadMore runs NextPageCommand. The constraint on T makes the cast to the base
            // view model always valid.
            infiniteScrollListener.LoadMore += (sender, e) => ((StoreResultsBaseViewModel)ViewModel).NextPageCommand.Execute();  
            storeResultsRecyclerView.AddOnScrollListener(infiniteScrollListener);
            storeResultsRecyclerView.SetLayoutManager(layoutManager);

            return view;
		}
	    public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
	    {
		    PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
	    }
    }

    [Register("renroren.droid.views.StoreResultsPharmacyFragment")]
	public class StoreResultsPharmacyFragment : StoreResultsBaseFragment<StoreResultsPharmacyViewModel>
    {		
    }
}
