/*
 * Shows the user's scripts in two tabs, available repeats and history, each a fragment bound to a
 * child view model exposed by YourScriptsViewModel. The activity makes the toolbar its action bar
 * and gives a view-pager adapter the two fragment descriptions. It then links the tab layout to
 * the pager and binds a busy overlay to the view model's busy state and message. A page-change
 * listener shows the filter control only while the first tab is selected.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using MvvmCross.Droid.Support.V7.AppCompat;
using Renroren.ViewModels;
using Android.Views;
using MvvmCross.Platforms.Android.Views;
using System.Collections.Generic;
using Renroren.Droid.Adapters;
using Android.Support.V4.View;
using System;
using Renroren.Droid.Controls;
using MvvmCross.Platforms.Android;
using MvvmCross;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Android.Graphics;

namespace Renroren.Droid.Views
{
    [Activity(ResizeableActivity = true, Theme = "@style/AppTheme.Forms", ScreenOrientation = ScreenOrientation.Portrait,
        WindowSoftInputMode = SoftInput.StateAlwaysHidden)]
    public class YourScriptsView : MvvmCross.Droid.Support.V7.AppCompat.MvxAppCompatActivity<YourScriptsViewModel>
    {
        protected BindableHud BindableHud { get; set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.YourScriptsView);

            var collapsingToolbar = FindViewById<Android.Support.Design.Widget.CollapsingToolbarLayout>(Resource.Id.collapsingToolbar);
            // Turning TitleEnabled off stops the collapsing layout from drawing its own title; the
            // toolbar below then becomes the support action bar.
            collapsingToolbar.TitleEnabled = false;
            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            SupportActionBar.SetDisplayHomeAsUpEnabled(false);

            // List order sets the tab positions: index 0 is the active list and index 1 is the
            // history, and the page listener's position check relies on this.
            var fragments = new List<MvxViewPagerFragmentAdapter.FragmentInfo>() {
                new MvxViewPagerFragmentAdapter.FragmentInfo(){FragmentType = typeof(ActiveScriptsFragment), Title = "Available Repeats", ViewModel = ViewModel.ActiveScripts },
                new MvxViewPagerFragmentAdapter.FragmentInfo(){FragmentType = typeof(HistoricalScriptsFragment), Title = "History", ViewModel = ViewModel.HistoricalScripts }
            };

            var viewPager = FindViewById<ViewPager>(Resource.Id.pager);
            var adapter = new MvxViewPagerFragmentAdapter(this, SupportFragmentManager, fragments);
            viewPager.Adapter = adapter;

            var tabLayout = FindViewById<Android.Support.Design.Widget.TabLayout>(Resource.Id.tabLayout);
            tabLayout.SetupWithViewPager(viewPager);

            using (var listener = new InternalOnPageChangeListener())
            {
                viewPager.AddOnPageChangeListener(listener);
            }

            //Initialize bindable hud
            BindableHud = new BindableHud(this);

            var set = this.CreateBindingSet<YourScriptsView, YourScriptsViewModel>();
            // The overlay's text and its visibility both follow the view model, through
            // BusyMessage and IsBusy.
            set.Bind(BindableHud).For(b => b.Message).To(vm => vm.BusyMessage);
            set.Bind(BindableHud).For(b => b.Visible).To(vm => vm.IsBusy);
            set.Apply();
        }
    }

    #region InternalOnPageChangeListener

    /// <summary>
    /// Class that guarantee that we show the previous list searching icon
    /// in the right state, and not in the one that should be placed in
    /// the current screen
    /// </summary>
    internal class InternalOnPageChangeListener : ViewPager.SimpleOnPageChangeListener
    {

        public InternalOnPageChangeListener()
        {
        }

        public InternalOnPageChangeListener(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {

        }

        public override void OnPageSelected(int position)
        {
            base.OnPageSelected(position);


            // Looks up the control in whichever activity is currently on top, resolved through the
            // MvvmCross IoC container, so that activity must contain filterScriptsBy.
            var filterByMenu = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity.FindViewById<TextView>(Resource.Id.filterScriptsBy);

            // Position 0 is the available-repeats tab. For example, swiping to History gives 1,
            // and Gone hides the control and frees its layout space.
            if (position == 0)
            {
                filterByMenu.Visibility = ViewStates.Visible;
            }
            else
            {
                filterByMenu.Visibility = ViewStates.Gone;
            }
        }
    }
    #endregion
}
