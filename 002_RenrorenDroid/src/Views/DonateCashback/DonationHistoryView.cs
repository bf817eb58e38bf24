/*
 * Shows a charity's donation history: a spinner of charities above a list of past donations.
 * OnCreate binds the loading overlay to IsBusy, hides the scroll view and subscribes to
 * RefreshCharityHistoryView messages on the main thread. Each message rebuilds the list from
 * ViewModel.CharityHistoryList, then fills the spinner from ViewModel.CharityDetailsMaps and
 * preselects ViewModel.CharityName. Picking a spinner entry passes its index to
 * SelectedCharityAsync and rebuilds the list. The subscription token is kept so OnDestroy can
 * unsubscribe.
 */
using System.Collections.ObjectModel;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Renroren.Droid.Controls;
using Renroren.Models.DonateCashback;
using Renroren.ViewModels.DonateCashback;
using AdapterView = Android.Widget.AdapterView;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Plugin.Messenger;
using System.Collections.Generic;

namespace Renroren.Droid.Views.DonateCashback
{
    [Activity(Theme = "@style/AppTheme.Forms", ScreenOrientation = ScreenOrientation.Portrait,
        ResizeableActivity = true, WindowSoftInputMode = SoftInput.StateAlwaysHidden | SoftInput.AdjustPan)]
    public class DonationHistoryView : MvxActivity<DonationHistoryViewModel>
    {
        IMvxMessenger _messenger;
        /// <summary>
        /// Kept for the life of the activity and passed to Unsubscribe in OnDestroy.
        /// </summary>
        MvxSubscriptionToken _token;

        private RecyclerView _donationtRecyclerView;
        private DonationRecyclerViewAdapter _donationRecyclerViewAdapter;
        private RecyclerView.LayoutManager _donationLayoutManager;
        /// <summary>
        /// Hidden in OnCreate and made visible only by SetupView, so nothing shows before the first
        /// refresh message.
        /// </summary>
        private ScrollView _backgroundView;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Create your application here
            this.RequestWindowFeature(WindowFeatures.NoTitle);

            this.SetContentView(Resource.Layout.donations_history);

            var bindableHud = new BindableHud(this);

            var set = this.CreateBindingSet<DonationHistoryView, DonationHistoryViewModel>();

            set.Bind(bindableHud).For(b => b.Visible).To(vm => vm.IsBusy);

            set.Apply();

            _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // Delivered on the UI thread, so OnRefreshView can touch views directly.
            _token = _messenger.SubscribeOnMainThread<RefreshCharityHistoryView>(OnRefreshView);

            _backgroundView = FindViewById<ScrollView>(Resource.Id.cashback_scrollview);
            _backgroundView.Visibility = ViewStates.Gone;
        }

        private void OnRefreshView(RefreshCharityHistoryView message)
        {
            // The list is built first, then the spinner is filled and preselected from the same
            // view model state.
            SetupView();
            SpinnerInit();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _messenger.Unsubscribe<RefreshCharityHistoryView>(_token);
        }

        /// <summary>
        /// Spinner index i matches CharityDetailsMaps[i] because the string list is filled in
        /// collection order; spinner_ItemSelected relies on this when it passes e.Position on.
        /// </summary>
        private void SpinnerInit()
        {
            ObservableCollection<CharityDetailsMap> charityDetailsMap = ViewModel.CharityDetailsMaps;
            List<string> charityDetailsMapValueList = new List<string>();

            foreach (var value in charityDetailsMap)
            {
                charityDetailsMapValueList.Add(value.Value);
            }

            var spinnerArrayAdapter = new ArrayAdapter<string>(this,
                Android.Resource.Layout.SimpleSpinnerItem, charityDetailsMapValueList);

            Spinner spinner = FindViewById<Spinner>(Resource.Id.spinner);
            spinner.ItemSelected += spinner_ItemSelected;
            spinnerArrayAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            spinner.Adapter = spinnerArrayAdapter;

            // Selects the first entry whose text equals CharityName. For example, with values
            // ["A", "B"] and CharityName "B", index 1 is selected. With no match the spinner keeps
            // its default selection.
            for (int i = 0; i < charityDetailsMapValueList.Count; i++)
            {
                if (charityDetailsMapValueList[i].Equals(ViewModel.CharityName))
                {
                    spinner.SetSelection(i);
                    break;
                }
            }
        }

        /// <summary>
        /// e.Position is an index into CharityDetailsMaps, by the ordering set up in SpinnerInit.
        /// </summary>
        void spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            ViewModel.SelectedCharityAsync(e.Position);
            // The list is rebuilt straight after the call, from whatever CharityHistoryList holds
            // at that point.
            SetupView();
        }

        /// <summary>
        /// Each call creates a new layout manager, adapter and divider, and binds them to the
        /// recycler.
        /// </summary>
        private void SetupView()
        {
            _backgroundView.Visibility = ViewStates.Visible;
            _donationtRecyclerView = FindViewById<RecyclerView>(Resource.Id.donation_recycler);
            _donationtRecyclerView.HasFixedSize = true;
            _donationLayoutManager = new LinearLayoutManager(this);
            _donationtRecyclerView.SetLayoutManager(_donationLayoutManager);

            // The adapter gets the list for row contents and the view model for the row count.
            _donationRecyclerViewAdapter = new DonationRecyclerViewAdapter(ViewModel.CharityHistoryList, ViewModel);
            _donationtRecyclerView.SetAdapter(_donationRecyclerViewAdapter);

            var dividerItemDecoration = new SimpleDividerItemDecoration(this);
            _donationtRecyclerView.AddItemDecoration(dividerItemDecoration);
        }

        public class DonationRecyclerViewAdapter : RecyclerView.Adapter
        {
            public ObservableCollection<CharityHistoryList> charityHistoryList;
            private readonly Context _context;
            private readonly DonationHistoryViewModel _viewModel;

            public DonationRecyclerViewAdapter(ObservableCollection<CharityHistoryList> _donationData, DonationHistoryViewModel viewModel)
            {
                charityHistoryList = _donationData;
                _viewModel = viewModel;
            }

            /// <summary>
            /// The count comes from the view model's current CharityHistoryList, not from the
            /// adapter's own field.
            /// </summary>
            public override int ItemCount
            {
                get
                {
                    return _viewModel.CharityHistoryList.Count == 0 ? 0 : _viewModel.CharityHistoryList.Count;
                }
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var viewHolder = holder as DonationRecyclerViewHolder;
                // A null or empty list gives a placeholder row with blank date and amount.
                if (charityHistoryList != null && charityHistoryList.Count != 0)
                {
                    viewHolder.DonationName.Text = charityHistoryList[position].CharityName;
                    viewHolder.DonationDate.Text = "Date: " + charityHistoryList[position].Date;
                    // Values are concatenated with a fixed prefix; an Amount of 50 shows as
                    // "Amount: R50".
                    viewHolder.DonationAmount.Text = "Amount: R" + charityHistoryList[position].Amount;
                }
                else
                {
                    viewHolder.DonationDate.Text = string.Empty;
                    viewHolder.DonationAmount.Text = string.Empty;
                    viewHolder.DonationName.Text = "There are currently no donations";
                }
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                // attachToRoot is false because the RecyclerView attaches the row itself.
                View itemView =
                LayoutInflater.From(parent.Context).
                Inflate(Resource.Layout.donation_history_item, parent, false);
                return new DonationRecyclerViewHolder(itemView);
            }
        }

        /// <summary>
        /// Looks up the three text views once per inflated row so that binding a row does not
        /// search the layout again.
        /// </summary>
        public class DonationRecyclerViewHolder : RecyclerView.ViewHolder
        {
            public RenrorenTextView DonationName { get; set; }
            public RenrorenTextView DonationDate { get; set; }
            public RenrorenTextView DonationAmount { get; set; }

            public DonationRecyclerViewHolder(View itemview) : base(itemview)
            {
                DonationName = itemview.FindViewById<RenrorenTextView>(Resource.Id.donation_name);
                DonationDate = itemview.FindViewById<RenrorenTextView>(Resource.Id.donation_date);
                DonationAmount = itemview.FindViewById<RenrorenTextView>(Resource.Id.donation_amount);
            }
        }
    }
}
