/*
 * Store search screen with three tabs, All, Pharmacy and Clinic, each a fragment fed by its own
 * child view model of StoreLocatorViewModel. On creation it builds the tabs, binds a busy
 * overlay's message and visibility, and checks location permission. If permission is already
 * granted it starts a location search at once. Otherwise it asks for permission, and the search
 * starts later from OnRequestPermissionsResult once the user grants it. When the screen resumes
 * and the view model asks for it, the screen closes.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Renroren.ViewModels;
using Renroren.Droid.Controls;
using Plugin.CurrentActivity;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V7.AppCompat;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using static Android.Support.Design.Widget.TabLayout;
using Android.Support.V4.View;
using Android.Support.Design.Widget;
using Renroren.Droid.Adapters;
using Android.Support.Graphics.Drawable;
using Android.Support.V4.App;
using Android.Content;

namespace Renroren.Droid.Views
{
    [Activity(
	    Theme = "@style/AppTheme.Forms",
        ScreenOrientation = ScreenOrientation.Portrait,
        WindowSoftInputMode = SoftInput.StateAlwaysHidden,
        ResizeableActivity = true)]
    public class StoreLocatorView : MvxAppCompatActivity<StoreLocatorViewModel>
    {
	    public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
	    {
		    // The result is passed to the permissions plugin first so its pending request can
		    // finish. The status is then checked again, and .Result blocks until that check
		    // completes.
		    PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		    var status = PermissionsImplementation.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Location);

		    if (status.Result != PermissionStatus.Granted) return;

		    // The returned task is not awaited, so the search runs in the background.
		    ViewModel.SearchByLocationAsync(true);
	    }

	    // ReSharper disable once UnassignedField.Global
        protected BindableHud BindableHud { get; set; }          

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            RequestWindowFeature(WindowFeatures.NoTitle);

            SetContentView(Resource.Layout.StoreLocatorView);

            // The tabs need the layout's views, so this runs after SetContentView.
            SetupViewPagerAndTabs();

			var editTextFont = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");

			((TextView)FindViewById<EditText>(Resource.Id.StoreLocatorView_SearchEditText)).SetTypeface(editTextFont, TypefaceStyle.Normal);

			BindableHud = new BindableHud(this);
			var bindingSet = this.CreateBindingSet<StoreLocatorView, StoreLocatorViewModel>();			

	        bindingSet.Bind(BindableHud).For(b => b.Message).To(vm => vm.BusyMessage);
			bindingSet.Bind(BindableHud).For(b => b.Visible).To(vm => vm.IsBusy);

			bindingSet.Apply();

            var status = PermissionsImplementation.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Location);

            // The request is not awaited. If the user grants access, the search starts from
            // OnRequestPermissionsResult instead of here.
            if (status.Result != PermissionStatus.Granted)
            {
                // ReSharper disable once UnusedVariable
                var denyPermissionRequested = PermissionsImplementation.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Location);
            }
            else
            {
                ViewModel.SearchByLocationAsync(true);
            }            
        }

        void SetupViewPagerAndTabs()
        {
            // The order of this list sets the tab positions 0, 1 and 2. CustomiseTab's indexes and
            // CurrentItem = 1 below rely on it.
            var tabs = new List<MvxViewPagerFragmentAdapter.FragmentInfo>
            {
                new MvxViewPagerFragmentAdapter.FragmentInfo { FragmentType = typeof(StoreResultsAllFragment), Title = "All", ViewModel = ViewModel.StoreResultsAll },
                new MvxViewPagerFragmentAdapter.FragmentInfo { FragmentType = typeof(StoreResultsPharmacyFragment), Title = "Pharmacy", ViewModel = ViewModel.StoreResultsPharmacy },
				new MvxViewPagerFragmentAdapter.FragmentInfo { FragmentType = typeof(StoreResultsClinicFragment), Title = "Clinic", ViewModel = ViewModel.StoreResultsClinic },
            };

            var viewPager = FindViewById<ViewPager>(Resource.Id.viewPager);
            var tabAdapter = new MvxViewPagerFragmentAdapter(this, SupportFragmentManager, tabs);
            viewPager.Adapter = tabAdapter;

            var tabLayout = FindViewById<TabLayout>(Resource.Id.tabLayouty);
            // SetupWithViewPager creates one tab per adapter page with the page title. GetTabAt
            // can only find the tabs after this call.
            tabLayout.SetupWithViewPager(viewPager);

            var tabTextFont = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");
			
	        // Leaving out the icon keeps the default of -1, which fails the iconResource > 0
	        // check, so the All tab shows text only.
	        CustomiseTab(tabLayout, 0, tabTextFont);
	        CustomiseTab(tabLayout, 1, tabTextFont, Resource.Drawable.ic_tab_1);
	        CustomiseTab(tabLayout, 2, tabTextFont, Resource.Drawable.ic_tab_2);

			if (ViewModel.FilterByPharmacy)
			{
				// Index 1 is the Pharmacy tab, so the screen opens on it when the view model asks
				// for pharmacy filtering.
				viewPager.CurrentItem = 1;
			}
        }

	    void CustomiseTab(TabLayout tabLayout, int tabIndex, Typeface typeface, int iconResource = -1)
	    {
		    var tab = tabLayout.GetTabAt(tabIndex);
		    // The view is inflated with no parent and gets its text from the tab's title, which
		    // the adapter set.
		    var tabTextView = (TextView)Android.Views.LayoutInflater.From(this).Inflate(Resource.Layout.TabLayoutTextItem, null);
		    tabTextView.Text = tab.Text;
		    tabTextView.Typeface = typeface;

			if (iconResource > 0)
			{
				// The arguments are start, top, end and bottom, so the icon sits above the text. A
				// 0 means no drawable on that side.
				tabTextView.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, iconResource, 0, 0);
			}
			
		    tab.SetCustomView(tabTextView);
	    }

		protected override void OnResume()
        {
	        base.OnResume();
			
	        if (ViewModel.ShouldCloseOnVisible)
	        {
		        // OnBackPressed closes this activity, so when ShouldCloseOnVisible is set the
		        // screen leaves as soon as it would reappear.
		        OnBackPressed();
	        }
        }
    }
}
