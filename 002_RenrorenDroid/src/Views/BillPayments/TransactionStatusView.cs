/*
 * Shows the result of a bill payment, or of a transaction opened from history, as a list of
 * name/value rows. OnCreate binds a progress HUD to IsBusy, hides the scroll container and
 * subscribes to RefreshTransactionStatus messages. Each message reveals the container and binds a
 * new adapter over ViewModel.TransactionStatusList, splitting every "name|value" entry into two
 * text views. The header close button and the back key both branch on ViewModel.page:
 * "historyPage" only closes, while other values finish or restart the bill-payment flow. OnDestroy
 * unsubscribes with the token taken in OnCreate.
 */
using System;
using System.Collections.ObjectModel;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Renroren.Droid.Controls;
using Renroren.Models.BillPayment;
using Renroren.ViewModels;
using Renroren.ViewModels.BillPayments;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Plugin.Messenger;


namespace Renroren.Droid.Views.BillPayments
{
     /// <summary>
     /// NoHistory keeps this activity out of the back stack once the user leaves it, so it is not
     /// returned to later.
     /// </summary>
     [Activity(Theme = "@style/AppTheme.Forms",
               NoHistory = true,
                ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait,
                WindowSoftInputMode = SoftInput.AdjustPan | SoftInput.StateAlwaysHidden,
                ResizeableActivity = true)]

    public class TransactionStatusView : MvvmCross.Platforms.Android.Views.MvxActivity<TransactionStatusViewModel>
    {
        #region #1. Available Variables
        ScrollView _backgroundView;
        IMvxMessenger _messenger;
        MvxSubscriptionToken _token;
        ImageButton _headerCloseButton;

        private RecyclerView _tranactionStatusRecyclerView;
        private TranactionStatusRecyclerViewAdapter _tranactionStatusRecyclerViewAdapter;
        private RecyclerView.LayoutManager _tranactionStatusLayoutManager;


        #endregion

        #region #2. Override Methods
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Create your application here
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.transaction_status_view);
            var progressDialog = new BindableHud(this);

            _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            _token = _messenger.SubscribeOnMainThread<RefreshTransactionStatus>(OnRefreshView);

            var set = this.CreateBindingSet<TransactionStatusView, TransactionStatusViewModel>();
            set.Bind(progressDialog).For(v => v.Visible).To(vm => vm.IsBusy);
            set.Apply();

            _backgroundView = FindViewById<ScrollView>(Resource.Id.transactionstatusContainerContent);
            // The list area stays hidden until OnRefreshView runs, so nothing shows before data
            // arrives.
            _backgroundView.Visibility = ViewStates.Gone;
            _headerCloseButton = FindViewById<ImageButton>(Resource.Id.header_close_button);
            _headerCloseButton.Click += (object sender, EventArgs args) =>
            {
                // With page "historyPage" the button only closes. Any other value first clears the
                // cached bill-payment data and then runs PaymentFinishCommand, in that order.
                if (ViewModel.page == "historyPage")
                {
                    this.ViewModel.CloseViewCommand.Execute();
                }
                else
                {
                    ViewModel.ClearBillPaymentCachedData.Execute();
                    ViewModel.PaymentFinishCommand.Execute();
                }
            };
        }

        private void OnRefreshView(RefreshTransactionStatus message)
        {
            _backgroundView.Visibility = ViewStates.Visible;
            _tranactionStatusRecyclerView = FindViewById<RecyclerView>(Resource.Id.transactionstatus_recycler_view);
            _tranactionStatusRecyclerView.HasFixedSize = true;
            _tranactionStatusLayoutManager = new LinearLayoutManager(this);
            _tranactionStatusRecyclerView.SetLayoutManager(_tranactionStatusLayoutManager);
            // A fresh adapter is made per message over the list the view model holds at that
            // moment. HasFixedSize tells the RecyclerView that content changes do not alter its
            // own size.
            _tranactionStatusRecyclerViewAdapter = new TranactionStatusRecyclerViewAdapter(ViewModel.TransactionStatusList);

            _tranactionStatusRecyclerView.SetAdapter(_tranactionStatusRecyclerViewAdapter);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

           // From here on, RefreshTransactionStatus messages are no longer routed to
           // OnRefreshView.
           _messenger.Unsubscribe<RefreshTransactionStatus >(_token);
        }

        public override void OnBackPressed()
        {
            // Unlike the close button, the back key outside history runs PayAnotherBillCommand and
            // does not clear cached bill-payment data.
            if (ViewModel.page == "historyPage")
            {
                this.ViewModel.CloseViewCommand.Execute();
            }
            else
            {
                ViewModel.PayAnotherBillCommand.Execute();
            }
            // The command runs before base.OnBackPressed, which then finishes this activity as
            // usual.
            base.OnBackPressed();
        }

        #endregion

        #region #3. Helper Classes

        /// <summary>
        /// Works like the adapter on the bill-payment detail screen, but reads
        /// TransactionStatusList and creates TransactionStatusRecyclerViewHolder rows.
        /// </summary>
        public class TranactionStatusRecyclerViewAdapter : RecyclerView.Adapter
        {
            public ObservableCollection<string> _TransactionStatusList;

            public event EventHandler<int> ItemClick;
            public TranactionStatusRecyclerViewAdapter(ObservableCollection<string> data)
            {
                _TransactionStatusList = data;
            }

            public override int ItemCount => _TransactionStatusList.Count;

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var myHolder = holder as TransactionStatusRecyclerViewHolder;
                // Each entry needs at least one '|': "Status|Successful" fills the name and value
                // views, and any part after a second '|' is dropped.
                var bindValue = _TransactionStatusList[position].Split('|');
                myHolder.HeaderName.Text = bindValue[0];
                myHolder.HeaderValue.Text = bindValue[1];
            }
            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.transactionstatus_recyclerview_iteminfo_layout, parent, false);
                TransactionStatusRecyclerViewHolder viewHolder = new TransactionStatusRecyclerViewHolder(itemView, OnClick);
                return viewHolder;
            }
            /// <summary>
            /// Raises ItemClick with the row position only when a handler is attached.
            /// </summary>
            void OnClick(int position)
            {
                if (ItemClick != null)
                    ItemClick(this, position);
            }
        }
        public class TransactionStatusRecyclerViewHolder : RecyclerView.ViewHolder
        {
            public RenrorenTextView HeaderName { get; set; }
            public RenrorenTextView HeaderValue { get; set; }

            public TransactionStatusRecyclerViewHolder(View itemview, Action<int> listener) : base(itemview)
            {
                HeaderName = itemview.FindViewById<RenrorenTextView>(Resource.Id.transactionstatus_item_header_name);
                HeaderValue = itemview.FindViewById<RenrorenTextView>(Resource.Id.transactionstatus_item_header_value);

                // The click handler reads LayoutPosition at click time, so a row that has moved
                // reports its current position.
                itemview.Click += (sender, e) => listener(LayoutPosition);
            }
        }
        #endregion
    }
}
