/*
 * An activity with two tabs, points earned and cashback history, that swap which list and header
 * section are visible. OnCreate picks one of three content states from the club card status, sets
 * the header labels for the points list, hides the cashback parts and builds the tabs. The tab
 * listener is registered only after both tabs exist. OnStart then selects the cashback tab, so
 * OnTabSelected sets visibility and labels for it. Both tabs share the same two header TextViews,
 * which are rewritten on each switch.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using Renroren.Droid.Adapters;
using Renroren.Droid.Controls;
using Renroren.Models;
using Renroren.ViewModels;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace Renroren.Droid.Views
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/AppTheme.Forms", WindowSoftInputMode = SoftInput.AdjustResize, ResizeableActivity = true)]
    public class PointsAndCashbackFragment : BaseActivity<PointsAndCashBackViewModel>, TabLayout.IOnTabSelectedListener
    {
        private TabLayout _tabLayout;
        MvvmCross.Droid.Support.V7.RecyclerView.MvxRecyclerView recyclerViewPoints;
        MvvmCross.Droid.Support.V7.RecyclerView.MvxRecyclerView recyclerViewCashback;
        private LinearLayout pointsClick;
        private LinearLayout cashBackHistory;
        private TextView leftGrayText;
        private TextView rightGrayText;
        private List<MvxViewPagerFragmentAdapter.FragmentInfo> fragments;
        private MvxViewPagerFragmentAdapter pagerAdapter;
        private ViewPager viewPager;
        private SimpleDividerItemDecoration _itemDecoration;

        /// <summary>
        /// Header label texts: the first pair heads the points list, the second pair heads the
        /// cashback list.
        /// </summary>
        string clickStores = "Click Store";
        string clickPoints = "Points";
        string dateLoaded = "Date Loaded";
        string amount = "Amount";
        private ImageButton homepageClubcardImage;
        private LinearLayout mainContent;

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);

                this.RequestWindowFeature(WindowFeatures.NoTitle);
                SetContentView(Resource.Layout.pointsandcashback_view);
                leftGrayText = FindViewById<TextView>(Resource.Id.leftGrayText);
                rightGrayText = FindViewById<TextView>(Resource.Id.rightGrayText);
                homepageClubcardImage = FindViewById<ImageButton>(Resource.Id.homepage_clubcard_image);
                mainContent = FindViewById<LinearLayout>(Resource.Id.main_content);

                _tabLayout = FindViewById<TabLayout>(Resource.Id.tab_layout);

                // With a club card, the main content shows. With no card but a non-blank customer
                // detail response, only the club card image button shows. Otherwise both are
                // hidden.
                if (ViewModel.HasClubCard)
                {
                    mainContent.Visibility = ViewStates.Visible;
                    homepageClubcardImage.Visibility = ViewStates.Gone;
                    // Labels are set only for a non-empty points list and cleared only for a null
                    // one. An empty but non-null list leaves whatever text the labels already
                    // hold.
                    if (ViewModel.RenrorenPointsList != null)
                    {
                        if (ViewModel.RenrorenPointsList.Count != 0)
                        {
                            leftGrayText.Text = clickStores;
                            rightGrayText.Text = clickPoints;
                        }
                    }
                    else
                    {
                        leftGrayText.Text = "";
                        rightGrayText.Text = "";
                    }
                }
                else if (!string.IsNullOrWhiteSpace(ViewModel.CustomerDetailResponse))
                {
                    mainContent.Visibility = ViewStates.Gone;
                    homepageClubcardImage.Visibility = ViewStates.Visible;
                }
                else
                {
                    mainContent.Visibility = ViewStates.Gone;
                    homepageClubcardImage.Visibility = ViewStates.Gone;

                }

                recyclerViewPoints = FindViewById<MvvmCross.Droid.Support.V7.RecyclerView.MvxRecyclerView>(Resource.Id.recyclerView1);
                recyclerViewCashback = FindViewById<MvvmCross.Droid.Support.V7.RecyclerView.MvxRecyclerView>(Resource.Id.recyclerView2);

                // A single decoration instance is shared by both lists.
                _itemDecoration = new SimpleDividerItemDecoration(this);
                recyclerViewPoints.AddItemDecoration(_itemDecoration);
                recyclerViewCashback.AddItemDecoration(_itemDecoration);
                pointsClick = FindViewById<LinearLayout>(Resource.Id.pointsClick);
                cashBackHistory = FindViewById<LinearLayout>(Resource.Id.cashBackHistory);
                // The cashback section starts hidden to match the points tab selected in
                // SetupTabs. That first selection happens before the listener exists, so it never
                // reaches OnTabSelected.
                cashBackHistory.Visibility = ViewStates.Gone;
                recyclerViewCashback.Visibility = ViewStates.Gone;
                SetupTabs();


            }
            catch (System.Exception ex)
            {
                ex.ToString();
            }
        }

        public void OnTabReselected(TabLayout.Tab tab)
        {

        }

        protected override void OnStart()
        {
            base.OnStart();
            // Runs on every start, including returns to this activity. If tab 1 is not already
            // selected, this fires OnTabSelected with position 1 and switches to the cashback
            // view. If it is already selected, TabLayout reports a reselection, which
            // OnTabReselected ignores.
            _tabLayout.GetTabAt(1).Select();
        }

        public void OnTabSelected(TabLayout.Tab tab)
        {
            // Position 0 shows the points section and list; position 1 shows the cashback section
            // and list. Each case hides the other pair. Any other position changes nothing, and
            // only two tabs are ever added.
            switch (tab.Position)
            {
                case 0:
                    pointsClick.Visibility = ViewStates.Visible;
                    cashBackHistory.Visibility = ViewStates.Gone;
                    if (ViewModel.RenrorenPointsList != null)
                    {
                        if (ViewModel.RenrorenPointsList.Count != 0)
                        {
                            leftGrayText.Text = clickStores;
                            rightGrayText.Text = clickPoints;
                        }
                    }
                    else
                    {
                        leftGrayText.Text = "";
                        rightGrayText.Text = "";
                    }

                    recyclerViewCashback.Visibility = ViewStates.Gone;
                    recyclerViewPoints.Visibility = ViewStates.Visible;
                    break;
                case 1:
                    pointsClick.Visibility = ViewStates.Gone;
                    cashBackHistory.Visibility = ViewStates.Visible;
                    // Same label rule as the points tab. An empty non-null cashback list keeps the
                    // previous tab's labels: switching from 3 points rows to 0 cashback rows
                    // leaves "Click Store" and "Points" showing.
                    if (ViewModel.CashbackRewardsList != null)
                    {
                        if (ViewModel.CashbackRewardsList.Count != 0)
                        {
                            leftGrayText.Text = dateLoaded;
                            rightGrayText.Text = amount;
                        }

                    }
                    else
                    {
                        leftGrayText.Text = "";
                        rightGrayText.Text = "";
                    }
                    recyclerViewCashback.Visibility = ViewStates.Visible;
                    recyclerViewPoints.Visibility = ViewStates.Gone;
                    break;
                default:
                    break;
            }
        }


        public void OnTabUnselected(TabLayout.Tab tab)
        {

        }

        private void SetupTabs()
        {
            // The created typeface is not assigned to anything here.
            Typeface.CreateFromAsset(Application.Context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");

            CreateCustomTab(_tabLayout, "Points earned", true);
            CreateCustomTab(_tabLayout, "Cashback history", false);
            // The listener is added after the tabs so the selection made by AddTab does not call
            // OnTabSelected.
            _tabLayout.AddOnTabSelectedListener(this);
        }

        /// <summary>
        /// With setSelected true, the new tab becomes the selected tab as it is added.
        /// </summary>
        private void CreateCustomTab(TabLayout tabLayout, string title, bool setSelected)
        {
            TabLayout.Tab tab = tabLayout.NewTab();
            tab.SetText(title);
            tabLayout.AddTab(tab, setSelected);

        }
    }
}
