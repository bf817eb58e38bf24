/*
 * Shows the home screen in the navigation host's content frame. It is made up of a fixed list of
 * eight tappable items, a card container that opens the card view, and a fingerprint-login prompt
 * whenever the view is created and the stored login and device allow it. OnCreateView binds the
 * busy HUD and three flags from HomeViewModel one-way onto fragment properties, and OnResume reads
 * those flags to select a tab in the activity's TabLayout. Item taps go through HomePageCommand to
 * OnItemClick, which picks a view-model command by matching the item's title. Accepting the
 * fingerprint prompt writes HideBiometricEnablePopup back to the view model, which suppresses the
 * prompt on later view creations.
 */
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Runtime;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V7.RecyclerView;
using Renroren.ViewModels;
using Android.Content;
using Android.Widget;
using System.Collections.ObjectModel;
using System;
using MvvmCross;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using System.Threading.Tasks;
using Renroren.Droid.Controls;
using Android.Support.V7.Widget;
using Android.App;
using Toolbar = Android.Support.V7.Widget.Toolbar;
using MvvmCross.ViewModels;
using Android.Net;
using MvvmCross.Commands;
using Android.Support.V4.Hardware.Fingerprint;
using Plugin.CurrentActivity;
using Plugin.Permissions;
using Android.Support.V4.App;
using Android.Content.PM;
using ZXing.Mobile;
using System.Windows;

namespace Renroren.Droid.Views
{
    /// <summary>
    /// Places this fragment into the content_frame container of the GlobalNavigationViewModel host,
    /// and Register fixes the Java-side class name.
    /// </summary>
    [MvxFragmentPresentationAttribute(typeof(GlobalNavigationViewModel), Resource.Id.content_frame)]
    [Register("renroren.droid.views.HomeFragment")]
    public class HomeFragment : BaseFragment<HomeViewModel>
    {
        /// <summary>
        /// Divider decoration attached to the recycler view in OnCreateView, built from the
        /// application context.
        /// </summary>
        SimpleDividerItemDecoration _itemDecoration;
        /// <summary>
        /// Backing list for the recycler view; each item's Title is also the key OnItemClick
        /// switches on, so titles must match the case labels exactly.
        /// </summary>
        ObservableCollection<HomePageItem> _homePageItemList;
        ImageView appbarClubCardThumbnail;
        /// <summary>
        /// Looked up from the hosting activity rather than this fragment's view, so it depends on
        /// the activity layout containing the tabs view.
        /// </summary>
        TabLayout tabLayout;
        protected ImageButton clubCardImageButton;
        /// <summary>
        /// Private "UserInfo" preferences keyed by login id; OnCreateView reads the entry for the
        /// current login to decide whether fingerprint prompts apply.
        /// </summary>
        public ISharedPreferences preferences;

        public override void OnResume()
        {
            base.OnResume();
            // IsDataLoaded arrives from the view model through a one-way binding, so notification
            // history is refreshed only after the view model reports its data loaded.
            if (IsDataLoaded)
            {
                ViewModel.GetNotificationHistory();
            }
            // The flags are checked in order, so if both are true only the ClubCard case runs and
            // tab 1 is selected.
            if (IsNavigateToClubCardScreen)
            {
                // The 1 ms delay with a continuation on the UI synchronization context defers the
                // tab change past the current resume pass while still touching views on the UI
                // thread.
                Task.Delay(1).ContinueWith(t => { ShowClubCardScreen(1); }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            else if (IsNavigateToShopOnlineScreen)
            {
                Task.Delay(1).ContinueWith(t => { ShowClubCardScreen(3); }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// Re-reads the tab layout from the activity on each call, then selects the tab at the
        /// given zero-based position, which must be within the activity's tab count.
        /// </summary>
        private void ShowClubCardScreen(int tabIndex)
        {
            tabLayout = Activity.FindViewById(Resource.Id.tabs) as TabLayout;
            tabLayout.GetTabAt(tabIndex).Select();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // Inflates with a null parent through the MvvmCross binding inflater, so bindings
            // declared in the layout attach to this fragment's view model.
            View view = this.BindingInflate(Resource.Layout.fragment_home, null);
            preferences = Android.App.Application.Context.GetSharedPreferences("UserInfo", FileCreationMode.Private);

            BindableHud = new BindableHud(Activity);

            // Binding set targets this fragment and the HUD; none of its bindings take effect
            // until Apply.
            var set = this.CreateBindingSet<HomeFragment, HomeViewModel>();

            set.Bind(BindableHud).For(b => b.Visible).To(vm => vm.IsBusy);
            set.Bind(BindableHud).For(b => b.Message).To(vm => vm.BusyMessage);
            // One-way: values flow only from the view model into these properties, and their
            // setters raise no change events, so nothing is pushed back.
            set.Bind(this).For(b => b.IsDataLoaded).To(vm => vm.IsDataLoaded).Mode(MvvmCross.Binding.MvxBindingMode.OneWay);
            set.Bind(this).For(b => b.IsNavigateToClubCardScreen).To(vm => vm.NavigateToClubCardScreen).Mode(MvvmCross.Binding.MvxBindingMode.OneWay);
            set.Bind(this).For(b => b.IsNavigateToShopOnlineScreen).To(vm => vm.NavigateToShopOnlineScreen).Mode(MvvmCross.Binding.MvxBindingMode.OneWay);
            set.Apply();

            // A new list with freshly decoded bitmaps is built on every view creation; the order
            // of Add calls is the display order.
            _homePageItemList = new ObservableCollection<HomePageItem>();
            _homePageItemList.Add(new HomePageItem
            {
                Title = "My ClubCard Deals",
                Image = BitmapFactory.DecodeResource(Resources, Resource.Drawable.ic_home_my_clubcard_deals),
            });
            _homePageItemList.Add(new HomePageItem
            {
                Title = "My ClubCard Rewards",
                Image = BitmapFactory.DecodeResource(Resources, Resource.Drawable.ic_home_my_clubcard_rewards),
            });
            _homePageItemList.Add(new HomePageItem
            {
                Title = "Earn ClubCard Points",
                Image = BitmapFactory.DecodeResource(Resources, Resource.Drawable.ic_home_earn_clubcard_points),
            });
            _homePageItemList.Add(new HomePageItem
            {
                Title = "Digital Gift Vouchers",
                Image = BitmapFactory.DecodeResource(Resources, Resource.Drawable.ic_home_digital),
            });
            _homePageItemList.Add(new HomePageItem
            {
                Title = "Submit a New Script",
                Image = BitmapFactory.DecodeResource(Resources, Resource.Drawable.ic_home_submit_script),
            });
            _homePageItemList.Add(new HomePageItem
            {
                Title = "Order a Repeat Script",
                Image = BitmapFactory.DecodeResource(Resources, Resource.Drawable.ic_home_order_repeat),
            });
            _homePageItemList.Add(new HomePageItem
            {
                Title = "Shop Online",
                Image = BitmapFactory.DecodeResource(Resources, Resource.Drawable.ic_home_shop_online),
            });
            _homePageItemList.Add(new HomePageItem
            {
                Title = "Track my online order",
                Image = BitmapFactory.DecodeResource(Resources, Resource.Drawable.ic_home_track_online_order),
            });

            // The recycler view comes from the freshly inflated view, not from the activity.
            var lstView = view.FindViewById<MvxRecyclerView>(Resource.Id.homeRecyclerView);

            _itemDecoration = new SimpleDividerItemDecoration(Activity.ApplicationContext);
            lstView.AddItemDecoration(_itemDecoration);
            lstView.ItemsSource = _homePageItemList;
            // Taps run HomePageCommand with the tapped HomePageItem as its parameter.
            lstView.ItemClick = HomePageCommand;

            tabLayout = Activity.FindViewById(Resource.Id.tabs) as TabLayout;
            // The prompt container belongs to the activity layout and is hidden each time the home
            // view is created.
            Activity.FindViewById<RelativeLayout>(Resource.Id.club_card_prompt_container).Visibility = ViewStates.Gone;

            FingerprintManagerCompat fingerprintManager = FingerprintManagerCompat.From(Activity);
            // All three must hold: a non-empty login id, a non-empty preference stored under that
            // id, and fingerprint hardware. For example, id "abc" with a saved value under "abc"
            // on a device with a sensor passes; if any condition fails, no popup is shown.
            if (!string.IsNullOrEmpty(ViewModel.UserLoginId) && !string.IsNullOrEmpty(preferences.GetString(ViewModel.UserLoginId, string.Empty)) && fingerprintManager.IsHardwareDetected)
            {
                
                if (fingerprintManager.HasEnrolledFingerprints)
                {
                    if (!ViewModel.HideBiometricEnablePopup)
                    {
                        EnableBiometricLoginPopup(Activity);
                    }
                }
                else
                {
                    // Hardware exists but no fingerprints are enrolled, so only the informational
                    // popup appears; this branch ignores HideBiometricEnablePopup.
                    FingerPrintHardwareAvailableButNotRegisteredPopup(Activity);
                }
            }
            
            var clubCardSinCard = view.FindViewById<RelativeLayout>(Resource.Id.rlClubCardContainer);
            // Tapping the card container opens the card view through the view model regardless of
            // HasClubCard.
            clubCardSinCard.Click += delegate
            {
                ViewModel.ViewClubCardCommand.Execute();
            };

            return view;
        }

        /// <summary>
        /// Shows the enable prompt on the given activity; "Yes" runs EnableBiometricLogin, and "No"
        /// closes the dialog without changing any state.
        /// </summary>
        public void EnableBiometricLoginPopup(Activity activity)
        {
            var alert = new AlertDialog.Builder(activity);
            alert.SetTitle("Enable Fingerprint Login?");
            alert.SetMessage("Automatically signs you in to the Brightleaf app with your fingerprint.");
            alert.SetPositiveButton("Yes", EnableBiometricLogin);
            alert.SetNegativeButton("No", (sender, e) => { return; });
            alert.Show();
        }

        private void EnableBiometricLogin(object sender, DialogClickEventArgs e)
        {
            // Setting this flag makes the HideBiometricEnablePopup check in OnCreateView skip the
            // enable prompt on later view creations.
            ViewModel.HideBiometricEnablePopup = true;
        }

        /// <summary>
        /// Informational dialog whose only OK button dismisses it without further action.
        /// </summary>
        private void FingerPrintHardwareAvailableButNotRegisteredPopup(Activity activity)
        {
            var alert = new AlertDialog.Builder(activity);
            alert.SetMessage("Fingerprint authentication is not enabled on this device. Enable in settings.");
            alert.SetNeutralButton("OK", (sender, e) => { return; });
            alert.Show();
        }
        private void redirectToSettings(object sender, DialogClickEventArgs e)
        {
            // Builds an intent for the system app-details settings screen, targeting this app
            // through a "package:" URI.
            Intent intent = new Intent(action: "android.settings.APPLICATION_DETAILS_SETTINGS", uri: Android.Net.Uri.Parse(uriString: "package:" + Android.App.Application.Context.PackageName));
            this.StartActivity(intent);
        }

        MvxCommand<HomePageItem> _homePageCommand;
        public MvxCommand<HomePageItem> HomePageCommand
        {
            get
            {
                // Created on the first read and cached, so the recycler view and later reads share
                // one command instance.
                return _homePageCommand = _homePageCommand ?? new MvxCommand<HomePageItem>(OnItemClick);
            }
        }

        async void OnItemClick(HomePageItem homePageItem)
        {
            // Dispatch is by exact, case-sensitive title; a title with no matching case falls to
            // default and does nothing.
            switch (homePageItem.Title)
            {
                case "My ClubCard Deals":
                    // Card-dependent features fall back to ViewClubCardCommand when the user has
                    // no club card.
                    if (ViewModel.HasClubCard)
                    {
                        ViewModel.AppOnlyPromoCommand.Execute();
                    }
                    else
                    {
                        ViewModel.ViewClubCardCommand.Execute();
                    }
                    break;
                case "My ClubCard Rewards":
                    // Uses the tabLayout field set in OnCreateView (and refreshed by
                    // ShowClubCardScreen) to switch directly to tab 1.
                    tabLayout.GetTabAt(1).Select();
                    break;
                case "Earn ClubCard Points":
                    if (ViewModel.HasClubCard)
                    {
                        ViewModel.EarnClubCardPointsCommand.Execute();
                    }
                    else
                    {
                        ViewModel.ViewClubCardCommand.Execute();
                    }
                    break;
                case "Donate Cashback":
                    if (ViewModel.HasClubCard)
                    {
                        ViewModel.DonateCashbackServiceCommand.Execute();
                    }
                    else
                    {
                        ViewModel.ViewClubCardCommand.Execute();
                    }
                    break;
               
                case "Submit a New Script":
                    ViewModel.SubmitScriptCommand.Execute();
                    break;
                case "Order a Repeat Script":
                    ViewModel.OrderRepeatCommand.Execute();
                    break;
                case "Shop Online":
                    ViewModel.ShopOnlineCommand.Execute();
                    break;
                case "Bills & Prepaid Services":
                    ViewModel.BillAndPrepaidServiceCommand.Execute();
                    break;
                case "Digital Gift Vouchers":
                    ViewModel.DigitalVoucherCommand.Execute();
                    break;
                case "BabyClub":
                    ViewModel.BabyClubServiceCommand.Execute();
                    break;
                case "Track my online order":
                    ViewModel.TrackMyOrderCommand.Execute();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Row model for the home list: Image is the decoded bitmap shown in the row, and Title is
        /// both the display text and the dispatch key.
        /// </summary>
        public class HomePageItem : MvxNotifyPropertyChanged
        {
            public Bitmap Image { get; set; }
            public string Title { get; set; }
        }
      
        bool _isNavigateToClubCardScreen = false;

        /// <summary>
        /// Bound one-way from NavigateToClubCardScreen; the setter only stores the value, and
        /// OnResume acts on it.
        /// </summary>
        public bool IsNavigateToClubCardScreen
        {
            get => _isNavigateToClubCardScreen;
            set
            {
                if (_isNavigateToClubCardScreen != value)
                {
                    _isNavigateToClubCardScreen = value;
                }
            }
        }

        bool _isNavigateToShopOnlineScreen = false;
        /// <summary>
        /// Bound one-way from NavigateToShopOnlineScreen; when true and the ClubCard flag is false,
        /// OnResume selects tab 3.
        /// </summary>
        public bool IsNavigateToShopOnlineScreen
        {
            get => _isNavigateToShopOnlineScreen;
            set
            {
                if (_isNavigateToShopOnlineScreen != value)
                {
                    _isNavigateToShopOnlineScreen = value;
                }
            }
        }

        bool _isDataLoaded = false;
        /// <summary>
        /// Bound one-way from the view model's IsDataLoaded; it gates the notification refresh in
        /// OnResume.
        /// </summary>
        public bool IsDataLoaded
        {
            get => _isDataLoaded;
            set
            {
                if (_isDataLoaded != value)
                {
                    _isDataLoaded = value;
                }
            }
        }

        private void LoadClubCardImage()
        {
            // Invisible rather than Gone keeps the button's layout space when a club card exists,
            // so surrounding views do not shift.
            if (ViewModel.HasClubCard)
            {
                clubCardImageButton.Visibility = ViewStates.Invisible;
            }
            else
            {
                clubCardImageButton.Visibility = ViewStates.Visible;
            }

        }
    }
}
