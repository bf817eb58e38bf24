/*
 * Hosts the three-page onboarding walkthrough in a pager, pairing each page fragment with a child
 * view model of the activity's view model. A page-change listener swaps the indicator image while
 * the user swipes and, when a page settles, clears animations left on the other two pages and
 * relabels the skip button, whose click only runs SwipedAwayCommand. The listener is attached in
 * OnCreate and detached in OnDestroy.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Widget;
using Android.OS;
using Renroren.ViewModels;
using Renroren.Droid.Adapters;
using Object = Java.Lang.Object;
using ViewPager = Android.Support.V4.View.ViewPager;
using MvvmCross.Droid.Support.V4;
using Renroren.Droid.Controls;
using Plugin.Settings.Abstractions;

namespace Renroren.Droid.Views
{
    [Activity(Theme = "@android:style/Theme.NoTitleBar", ScreenOrientation = ScreenOrientation.Portrait, ResizeableActivity = true)]
    public class WalkthroughView: MvxFragmentActivity<WalkthroughViewModel>
    {
        WalkthroughViewPager viewPager;
        WalkthroughPageChangeListener pageChangeListener;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.view_walkthrough);

            // List order fixes the page indices 0 to 2 that the listener's switches map to
            // indicator images and scroll view ids.
            var fragmentInfo = new List<MvxViewPagerFragmentAdapter.FragmentInfo>
            {
                new MvxViewPagerFragmentAdapter.FragmentInfo
                {
                    FragmentType = typeof(WalkthroughPharmacyFragment),
                    Title = "Pharmacy",
                    ViewModel = ViewModel.Pharmacy
                },
                new MvxViewPagerFragmentAdapter.FragmentInfo
                {
                    FragmentType = typeof(WalkthroughClubCardFragment),
                    Title = "ClubCard",
                    ViewModel = ViewModel.ClubCard
                },
                new MvxViewPagerFragmentAdapter.FragmentInfo
                {
                    FragmentType = typeof(WalkthroughPromotionsFragment),
                    Title = "Promotions",
                    ViewModel = ViewModel.Promotions
                }
            };

            viewPager = FindViewById<WalkthroughViewPager>(Resource.Id.viewPager);
            var pageIndicator = FindViewById<ImageView>(Resource.Id.walkthroughPageIndicator);
            var skipButton = FindViewById<Button>(Resource.Id.btnSkip_Walk);
            // Skip and GOT IT! are the same button and share this handler; only the label changes.
            skipButton.Click += (sender, e) => ViewModel.SwipedAwayCommand.Execute();

            // A limit of 2 keeps all three pages attached, so ResetAnimation can find the scroll
            // view of any other page through the pager.
            viewPager.OffscreenPageLimit = 2;

            var adapter = new MvxViewPagerFragmentAdapter(this, SupportFragmentManager, fragmentInfo);
            viewPager.Adapter = adapter;
            pageChangeListener = new WalkthroughPageChangeListener(viewPager, pageIndicator, skipButton);
            viewPager.AddOnPageChangeListener(pageChangeListener);
        }

        protected override void OnDestroy()
        {
            // Detaches the listener, which holds references to the pager, indicator and button.
            viewPager.RemoveOnPageChangeListener(pageChangeListener);
            base.OnDestroy();
        }
    }

    /// <summary>
    /// Keeps the walkthrough chrome in step with the pager; it holds no state beyond the three
    /// views it was given.
    /// </summary>
    public class WalkthroughPageChangeListener : Object, ViewPager.IOnPageChangeListener
    {
        readonly ViewPager viewPager;
        readonly ImageView pageIndicator;
        readonly Button skipButton;

        public WalkthroughPageChangeListener(ViewPager viewPager, ImageView pageIndicator, Button skipButton)
        {
            this.viewPager = viewPager;
            this.pageIndicator = pageIndicator;
            this.skipButton = skipButton;
        }

        public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {
            // Rounds to the nearer page so the indicator flips halfway through a swipe: position 0
            // with offset 0.6 gives 1. An index outside 0 to 2 keeps the first image.
            var roundPosition = positionOffset >= 0.5 ? position + 1 : position;
            var page = Resource.Drawable.walkthrough_features;
            switch (roundPosition)
            {
                case 0:
                    page = Resource.Drawable.walkthrough_features;
                    break;
                case 1:
                    page = Resource.Drawable.walkthrough_club_card;
                    break;
                case 2:
                    page = Resource.Drawable.walkthrough_promotions;
                    break;
            }

            pageIndicator.SetImageResource(page);
        }

        public void OnPageScrollStateChanged(int state)
        {

        }

        /// <summary>
        /// Runs when a page settles: clears animations on the other two pages and labels the button
        /// GOT IT! on the last page, SKIP otherwise.
        /// </summary>
        public void OnPageSelected(int position)
        {
            var buttonText = "SKIP";
            switch (position)
            {
                case 0:
                    ResetAnimation(1);
                    ResetAnimation(2);
                    break;
                case 1:
                    ResetAnimation(0);
                    ResetAnimation(2);
                    break;
                case 2:
                    ResetAnimation(0);
                    ResetAnimation(1);
                    buttonText = "GOT IT!";
                    break;
            }
            skipButton.Text = buttonText;
        }

        /// <summary>
        /// Looks the view up inside one page's scroll view, since every page reuses the same child
        /// ids.
        /// </summary>
        private static void ClearAnimationOnView<T>(ScrollView scrollView, int resourceId) where T : View
        {
            scrollView.FindViewById<T>(resourceId).ClearAnimation();
        }

        /// <summary>
        /// Maps a page index to its scroll view id and clears every animated child there; an index
        /// outside 0 to 2 throws ArgumentOutOfRangeException.
        /// </summary>
        private void ResetAnimation(int position)
        {
            int scrollViewId;
            switch (position)
            {
                case 0:
                    scrollViewId = Resource.Id.pharmacyScroll;
                    break;
                case 1:
                    scrollViewId = Resource.Id.clubCardScroll;
                    break;
                case 2:
                    scrollViewId = Resource.Id.promotionsScroll;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(position));
            }
            var scrollView = viewPager.FindViewById<ScrollView>(scrollViewId);
            ClearAnimationOnView<WalkthroughLeftLineView>(scrollView, Resource.Id.leftLineView);
            ClearAnimationOnView<WalkthroughRightLineView>(scrollView, Resource.Id.rightLineView);
            ClearAnimationOnView<ImageView>(scrollView, Resource.Id.walkthroughHeaderIcon);
            ClearAnimationOnView<ImageView>(scrollView, Resource.Id.walkthroughScriptsIcon);
            ClearAnimationOnView<ImageView>(scrollView, Resource.Id.pharmacyHeaderIcon);
            ClearAnimationOnView<View>(scrollView, Resource.Id.footerBox);
            ClearAnimationOnView<TextView>(scrollView, Resource.Id.headerTitle);
            ClearAnimationOnView<TextView>(scrollView, Resource.Id.detailText);
        }
    }
}
