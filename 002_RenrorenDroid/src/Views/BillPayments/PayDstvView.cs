/*
 * Shows the entries of ViewModel.DstvList in a list, revealed when the view model sends
 * RefreshDstv or when the add button is tapped with IDNumber filled in. OnCreate binds the
 * progress HUD to IsBusy, hides the list area, subscribes to the message and wires the button;
 * both triggers run SetupView, which builds a fresh adapter over the collection. A row tap passes
 * from the view holder through the adapter's ItemClick to DstvDetailsCommand with the row
 * position, and OnDestroy releases the subscription.
 */
using System;
using System.Collections.ObjectModel;
using Android.App;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Renroren.Droid.Controls;
using Renroren.Models.BillPayment;
using Renroren.ViewModels.BillPayments;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Plugin.Messenger;
using static Android.Support.V7.Widget.RecyclerView;

namespace Renroren.Droid.Views.BillPayments
{
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.StateHidden | SoftInput.AdjustResize, Theme = "@style/AppTheme.Forms", ResizeableActivity = true)]
    public class PayDstvView : MvxActivity<PayDstvViewModel>
    {
        private IMvxMessenger _messenger;
        /// <summary>
        /// Returned by SubscribeOnMainThread and passed back to Unsubscribe in OnDestroy.
        /// </summary>
        private MvxSubscriptionToken _token;

        /// <summary>
        /// Gone until SetupView first runs.
        /// </summary>
        private ScrollView _backgroundView;
        RecyclerView _addAccountRecyclerView;
        AddAccountRecyclerViewAdapter _addAccountRecyclerViewAdapter;
        RecyclerView.LayoutManager _addAccountLayoutManager;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            RequestWindowFeature(Android.Views.WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.PayDstvLayout);

            var hud = new BindableHud(this);
            var set = this.CreateBindingSet<PayDstvView, PayDstvViewModel>();
            // HUD visibility follows the view model's IsBusy.
            set.Bind(hud).For(b => b.Visible).To(vm => vm.IsBusy);
            set.Apply();

            _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // The callback runs on the UI thread, which SetupView requires since it changes views.
            _token = _messenger.SubscribeOnMainThread<RefreshDstv>(OnRefreshView);

            _backgroundView = FindViewById<ScrollView>(Resource.Id.scrollBackgroundView);
            _backgroundView.Visibility = ViewStates.Gone;

            AddAccountBtnInit();
        }

        void OnRefreshView(RefreshDstv message)
        {
            SetupView();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            _messenger.Unsubscribe<RefreshDstv>(_token);

        }

        void AddAccountBtnInit()
        {
            // The handler only reads view model state and rebuilds the list; it puts nothing into
            // DstvList itself.
            FindViewById<TextView>(Resource.Id.btnAdd).Click += async (sender, e) =>
            {
                AddAccountView();
            };
        }

        void AddAccountView()
        {
            //Check the value of the IDNumber property if string is empty
            if (!string.IsNullOrWhiteSpace(ViewModel.IDNumber))
            {
                SetupView();
            }
        }

        /// <summary>
        /// Each call creates a new layout manager and adapter over the current DstvList and makes
        /// the list area visible.
        /// </summary>
        private void SetupView()
        {
            _backgroundView.Visibility = ViewStates.Visible;

            _addAccountRecyclerView = FindViewById<RecyclerView>(Resource.Id.addAccountRecyclerView);
            _addAccountRecyclerView.HasFixedSize = true;

            _addAccountLayoutManager = new LinearLayoutManager(this);
            _addAccountRecyclerView.SetLayoutManager(_addAccountLayoutManager);

            _addAccountRecyclerViewAdapter = new AddAccountRecyclerViewAdapter(ViewModel.DstvList);
            _addAccountRecyclerViewAdapter.ItemClick += OnItemClick;
            _addAccountRecyclerView.SetAdapter(_addAccountRecyclerViewAdapter);

            var dividerItemDecoration = new SimpleDividerItemDecoration(this);
            _addAccountRecyclerView.AddItemDecoration(dividerItemDecoration);

        }

        /// <summary>
        /// position comes from the holder's LayoutPosition at tap time.
        /// </summary>
        void OnItemClick(object sender, int position)
        {
            ViewModel.DstvDetailsCommand.Execute(position);
        }

        /// <summary>
        /// Keeps a reference to the view model's collection and reads it by index for each row.
        /// </summary>
        public class AddAccountRecyclerViewAdapter : RecyclerView.Adapter
        {
            private ObservableCollection<VerifyResponseData> addAccountrData;
            public event EventHandler<int> ItemClick;
            public AddAccountRecyclerViewAdapter(ObservableCollection<VerifyResponseData> _addAccountData)
            {
                addAccountrData = _addAccountData;
            }

            // Fill in the contents of the row (invoked by the layout manager):
            public override void OnBindViewHolder(ViewHolder holder, int position)
            {
                // The cast always matches because OnCreateViewHolder creates only
                // AddAccountRecyclerViewHolder; BillerCustomName fills the name view and
                // BillerDetails the number view.
                var myMeterDetails = holder as AddAccountRecyclerViewHolder;
                myMeterDetails.AccountName.Text = addAccountrData[position].BillerCustomName;
                myMeterDetails.AccountNumber.Text = addAccountrData[position].BillerDetails;
            }
            // Create a new row view (invoked by the layout manager):
            public override ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                //Setup the view holder:
                View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.PayDstvRowLayout, parent, false);

                //Setup the click event for the vew rows
                return new AddAccountRecyclerViewHolder(view, OnClick);
            }
            void OnClick(int position)
            {
                if (ItemClick != null)
                    ItemClick(this, position);
            }

            public override int ItemCount
            {
                get
                {
                    // Read from the collection on each call, so the count matches its current
                    // contents.
                    return addAccountrData.Count;
                }
            }

        }
        /// <summary>
        /// Caches a row's two text views; the click handler reads LayoutPosition when tapped, so a
        /// recycled holder reports the row it currently shows.
        /// </summary>
        public class AddAccountRecyclerViewHolder : RecyclerView.ViewHolder
        {
            public RenrorenTextView AccountName { get; set; }
            public RenrorenTextView AccountNumber { get; set; }

            //Setup the holder and assign each subview of the row layout to its control:
            public AddAccountRecyclerViewHolder(View itemview, Action<int> listener) : base(itemview)
            {
                AccountName = itemview.FindViewById<RenrorenTextView>(Resource.Id.accountName);
                AccountNumber = itemview.FindViewById<RenrorenTextView>(Resource.Id.accountNumber);

                //Setup the click event for the view row
                itemview.Click += (sender, e) => listener(base.LayoutPosition);
            }
        }
    }
}
