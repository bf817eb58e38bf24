/*
 * Builds the club card screen: a collapsing toolbar header above two swipeable tabs, one for
 * cashback rewards and one for points activity. On creation the activity inflates its layout and
 * installs the toolbar as the action bar. It then hands a list of fragment descriptions to an
 * MvvmCross pager adapter and ties the tab strip to that pager, so tabs and pages stay in step.
 * Each tab's fragment is bound to a child view model exposed by this screen's own view model.
 */
using System.Collections.Generic;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Renroren.Droid.Adapters;
using Renroren.ViewModels;
using Plugin.CurrentActivity;
using Android.App;
using Android.Support.Graphics.Drawable;
using Android.Views;
using Android.Widget;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;
using static Android.Support.Design.Widget.TabLayout;
using Android.Support.V4.View;


namespace Renroren.Droid.Views
{
    [Activity(
        Theme = "@style/AppTheme.Forms",
        ScreenOrientation = ScreenOrientation.Portrait,
        WindowSoftInputMode = SoftInput.StateAlwaysHidden,
        ResizeableActivity = true)]
    public class ClubCardActivityView : MvxAppCompatActivity<ClubCardActivityViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            // The MvvmCross base sets up ViewModel during this call, so it must run before the tab
            // list below reads ViewModel.
            base.OnCreate(bundle); 

            // Window features have to be requested before SetContentView, because Android rejects
            // the request once content is set.
            RequestWindowFeature(WindowFeatures.NoTitle);

			SetContentView(Resource.Layout.ClubCardActivityView);

			// Turns off the collapsing layout's own title, so the header shows no title text.
			FindViewById<CollapsingToolbarLayout>(Resource.Id.collapsingToolbarLayout).TitleEnabled = false;
			var toolBar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolBar);
			SetSupportActionBar(toolBar);
			// No up arrow is shown in the toolbar.
			SupportActionBar.SetDisplayHomeAsUpEnabled(false);

			// List order is tab order: page 0 is cashback rewards and page 1 is points activity.
			var tabs = new List<MvxViewPagerFragmentAdapter.FragmentInfo>
			{
				new MvxViewPagerFragmentAdapter.FragmentInfo { FragmentType = typeof(CashbackRewardsFragment), Title = "Cashback rewards", ViewModel = ViewModel.CashbackRewards },
				new MvxViewPagerFragmentAdapter.FragmentInfo { FragmentType = typeof(PointsActivityFragment), Title = "Points activity", ViewModel = ViewModel.PointsActivity },
			};

			var viewPager = FindViewById<ViewPager>(Resource.Id.viewPager);
			var tabAdapter = new MvxViewPagerFragmentAdapter(this, SupportFragmentManager, tabs);
			viewPager.Adapter = tabAdapter;

			var tabLayout = FindViewById<TabLayout>(Resource.Id.tabLayout);
			// Builds one tab per adapter page from each entry's Title and keeps tab selection and
			// swipe position in sync.
			tabLayout.SetupWithViewPager(viewPager);			
		}
    }
}
