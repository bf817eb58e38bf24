/*
 * Shows the baby club home screen as a vertical list of six fixed menu rows, each with an image
 * and a title. SetupView builds the list, hands it to a nested adapter and subscribes to the
 * adapter's ItemClick event. Each row's view holder reports its tap position to the adapter, which
 * raises ItemClick, and OnItemClick turns that position into one view-model command. The row order
 * in the list and the case numbers in OnItemClick must stay in step.
 */
using System;
using System.Collections.ObjectModel;
using Android.App;
using Android.Content.PM;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Renroren.Droid.Controls;
using Renroren.Droid.Helpers;
using Renroren.ViewModels.BabyClub;
using MvvmCross;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Plugin.Messenger;

namespace Renroren.Droid.Views.BabyClub
{
    /// <summary>
    /// Portrait only; the soft keyboard starts hidden and the window resizes around it.
    /// </summary>
    [Activity(Theme = "@style/AppTheme.Forms", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden, ResizeableActivity = true)]
    public class BabyClubHomeView : MvxActivity<BabyClubHomeViewModel>
    {
        private IMvxMessenger _messenger;
        private MvxSubscriptionToken _token;
        private ScrollView _backgroundView;

        // BabyClubMenu
        private RecyclerView _babyclubMenuRecyclerView;
        private BabyClubMenuRecyclerViewAdapter _babyclubMenuRecyclerViewAdapter;
        private RecyclerView.LayoutManager _babyclubMenuLayoutManager;
        private ObservableCollection<BabyClubPageItem> _babyClubPageItems;

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            // Window features must be requested before content is added, so this sits between the
            // base call and SetContentView.
            RequestWindowFeature(WindowFeatures.NoTitle);

            SetContentView(Resource.Layout.BabyClubHomeView);
            SetupView();
        }

        private void SetupView()
        {
            // Row positions follow this order, from index 0 (stamp cards) to index 5 (profile),
            // and OnItemClick relies on the same order.
            _babyClubPageItems = new ObservableCollection<BabyClubPageItem>
            {
                new BabyClubPageItem { Title = "Your Stamp Cards", Image = Resource.Drawable.your_stamp_cards},
                new BabyClubPageItem { Title = "Shop Mother and Baby", Image = Resource.Drawable.shop_mother_and_baby},
                new BabyClubPageItem { Title = "Clinic Booking", Image = Resource.Drawable.clinic_booking},
                new BabyClubPageItem { Title = "Milestone Monitor", Image = Resource.Drawable.milestone_monitor},
                new BabyClubPageItem { Title = "Baby Hub", Image = Resource.Drawable.baby_hub},
                new BabyClubPageItem { Title = "My BabyClub Profile", Image = Resource.Drawable.my_babyclub_profile}
            };

            _babyclubMenuRecyclerView = FindViewById<RecyclerView>(Resource.Id.babyclub_menu_recyclerview);
            // Tells the RecyclerView that adapter changes do not alter its own size, so it can
            // skip re-measuring itself.
            _babyclubMenuRecyclerView.HasFixedSize = true;
            _babyclubMenuLayoutManager = new LinearLayoutManager(this);
            _babyclubMenuRecyclerView.SetLayoutManager(_babyclubMenuLayoutManager);

            _babyclubMenuRecyclerViewAdapter = new BabyClubMenuRecyclerViewAdapter(_babyClubPageItems);
            // Row taps arrive here through each holder's click listener and the adapter's OnClick.
            _babyclubMenuRecyclerViewAdapter.ItemClick += OnItemClick;
            _babyclubMenuRecyclerView.SetAdapter(_babyclubMenuRecyclerViewAdapter);

            var dividerItemDecoration = new SimpleDividerItemDecoration(this);
            _babyclubMenuRecyclerView.AddItemDecoration(dividerItemDecoration);
        }

        /// <summary>
        /// Maps a tapped row position to its command. For example, a tap on the third row, position
        /// 2 (Clinic Booking), runs ClinicBookingCommand. Positions outside 0 to 5 fall to default
        /// and do nothing.
        /// </summary>
        private void OnItemClick(object sender, int position)
        {
            switch (position)
            {
                default:
                    break;
                case 0:
                    ViewModel.YourStampCardsCommang.Execute();
                    break;
                case 1:
                    ViewModel.ShopMotherAndBabyCommand.Execute();
                    break;
                case 2:
                    ViewModel.ClinicBookingCommand.Execute();
                    break;
                case 3:
                    ViewModel.MilestoneMonitorCommand.Execute();
                    break;
                case 4:
                    ViewModel.BabyHubCommand.Execute();
                    break;
                case 5:
                    ViewModel.MyBabyClubProfileCommand.Execute();
                    break;
            }
        }

        /// <summary>
        /// Binds BabyClubPageItem entries to rows by index and forwards each row tap as the
        /// ItemClick event with the row position.
        /// </summary>
        public class BabyClubMenuRecyclerViewAdapter : RecyclerView.Adapter
        {
            public event EventHandler<int> ItemClick;
            ObservableCollection<BabyClubPageItem> babyclubMenuData = new ObservableCollection<BabyClubPageItem>();

            /// <summary>
            /// Keeps the caller's collection itself, so the row count and the row contents are both
            /// read from it.
            /// </summary>
            public BabyClubMenuRecyclerViewAdapter(ObservableCollection<BabyClubPageItem> _babyclubMenuData)
            {
                babyclubMenuData = _babyclubMenuData;
            }

            public override int ItemCount
            {
                get { return babyclubMenuData.Count; }
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var item = holder as BabyClubMenuRecyclerViewHolder;
                // Image holds a drawable resource id, so it is set by id rather than as a bitmap.
                item.MenuImage.SetImageResource(babyclubMenuData[position].Image);
                item.MenuTitle.Text = babyclubMenuData[position].Title;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                // Inflates without attaching to the parent, since RecyclerView attaches the row
                // itself, and gives the holder OnClick as its tap callback.
                return new BabyClubMenuRecyclerViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ListItem_BabyClubMenu, parent, false), OnClick);
            }

            void OnClick(int position)
                => ItemClick?.Invoke(this, position);
        }

        public class BabyClubMenuRecyclerViewHolder : RecyclerView.ViewHolder
        {
            public ImageView MenuImage { get; set; }
            public RenrorenTextView MenuTitle { get; set; }

            public BabyClubMenuRecyclerViewHolder(View itemview, Action<int> listener)
            : base(itemview)
            {
                MenuImage = itemview.FindViewById<ImageView>(Resource.Id.ivBabyClubMenu);
                MenuTitle = itemview.FindViewById<RenrorenTextView>(Resource.Id.tvBabyClubMenuTitle);
                // LayoutPosition is read when the tap happens, not when the holder is built, so a
                // recycled holder reports the row it currently shows.
                itemview.Click += (sender, e) => listener(LayoutPosition);
            }
        }

        /// <summary>
        /// One menu row: Image is a drawable resource id and Title is the text shown.
        /// </summary>
        public class BabyClubPageItem
        {
            public int Image { get; set; }
            public string Title { get; set; }
        }
    }
}
