/*
 * Shows payment-history entries in an Android activity and opens details for a tapped entry.
 * OnCreate binds a busy overlay to IsBusy, subscribes to RefreshPaymentHistoryView on the main
 * thread and hides the content. Each message then reveals the content and builds a list over
 * ViewModel.BillPaymentHistoryList, with one text row per entry. Row taps travel from the holder's
 * LayoutPosition through the adapter's ItemClick to HistoryDetailsCommand.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Renroren.Droid.Controls;
using Renroren.Helpers;
using Renroren.Models.BillPayment;
using Renroren.Plugins.Logger;
using Renroren.ViewModels.BillPayments;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.IoC;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Plugin.Messenger;
using System;
using System.Collections.ObjectModel;
using Activity = Android.App.Activity;
using Bitmap = Android.Graphics.Bitmap;

namespace Renroren.Droid.Views.BillPayments
{
    [Activity(ResizeableActivity = true, ScreenOrientation = ScreenOrientation.Portrait
        , Theme = "@style/AppTheme.Forms", WindowSoftInputMode = SoftInput.StateHidden | SoftInput.AdjustResize)]
    public class PaymentHistoryView : MvxActivity<PaymentHistoryViewModel>
    {

        private IMvxMessenger _messenger;
        /// <summary>
        /// Held so OnDestroy can unsubscribe; the refresh handler keeps running until then.
        /// </summary>
        private MvxSubscriptionToken _token;

        private ScrollView _backgroundView;
        private RecyclerView _billPaymentRecyclerView;
        private BillPaymentsRecyclerViewAdapter _billPaymentRecyclerViewAdapter;
        private RecyclerView.LayoutManager _billPaymentLayoutManager;

        /// <summary>
        /// Setup failures are logged at error level and not rethrown, leaving only the fields
        /// assigned before the failure set.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                RequestWindowFeature(WindowFeatures.NoTitle);
                SetContentView(Resource.Layout.PaymentHistoryScreenView);

                var hudController = new BindableHud(this);
                var set = this.CreateBindingSet<PaymentHistoryView, PaymentHistoryViewModel>();
                set.Bind(hudController)
                    .For(b => b.Visible)
                    .To(vm => vm.IsBusy);
                set.Apply();

                _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
                // Main-thread delivery lets OnRefreshView touch views directly.
                _token = _messenger.SubscribeOnMainThread<RefreshPaymentHistoryView>(OnRefreshView);

                _backgroundView = FindViewById<ScrollView>(Resource.Id.transparentBackgroundHome);
                _backgroundView.Visibility = ViewStates.Gone;
            }
            catch (Exception e)
            {
                new Logger().LogMessage(e.Message, LogMessageType.Error);
            }
        }

        void OnRefreshView(RefreshPaymentHistoryView message)
        {
            SetupView();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _messenger.Unsubscribe<RefreshPaymentHistoryView>(_token);
        }

        /// <summary>
        /// Called on each refresh message; builds a new adapter over the collection
        /// ViewModel.BillPaymentHistoryList refers to at that moment, and only here does the
        /// content view become visible.
        /// </summary>
        private void SetupView()
        {
            _backgroundView.Visibility = ViewStates.Visible;
            _billPaymentRecyclerView = FindViewById<RecyclerView>(Resource.Id.billPaymentHistoryRecyclerView);
            _billPaymentRecyclerView.HasFixedSize = true;

            _billPaymentLayoutManager = new LinearLayoutManager(this);
            _billPaymentRecyclerView.SetLayoutManager(_billPaymentLayoutManager);
            _billPaymentRecyclerViewAdapter = new BillPaymentsRecyclerViewAdapter(ViewModel.BillPaymentHistoryList);
            _billPaymentRecyclerViewAdapter.ItemClick += OnItemClick;
            _billPaymentRecyclerView.SetAdapter(_billPaymentRecyclerViewAdapter);
            SimpleDividerItemDecoration simpleDividerItemDecoration = new SimpleDividerItemDecoration(this);
            _billPaymentRecyclerView.AddItemDecoration(simpleDividerItemDecoration);
        }

        private void OnItemClick(object sender, int position)
        {
            // position indexes BillPaymentHistoryList as the adapter shows it.
            ViewModel.HistoryDetailsCommand.Execute(position);
        }

        private void OnClick(object obj)
        {
            ViewModel.HistoryCommand.Execute();
        }

        public class BillPaymentsRecyclerViewAdapter : RecyclerView.Adapter
        {
            public event EventHandler<int> ItemClick;

            public BillPaymentsRecyclerViewAdapter(ObservableCollection<OrderDataList> billData)
            {
                _BillPaymentHistoryList = billData;
            }

            public ObservableCollection<OrderDataList> _BillPaymentHistoryList;
            /// <summary>
            /// Counts the shared collection live, so the row count follows it.
            /// </summary>
            public override int ItemCount => _BillPaymentHistoryList.Count;

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var viewHolder = holder as BillPaymentsRecyclerViewHolder;
                viewHolder.BillName.Text = _BillPaymentHistoryList[position].BillName;
                viewHolder.BillDate.Text = "Date: " + _BillPaymentHistoryList[position].BillDate;
                // Every space is removed from TotalAmount, so "1 250.00" is shown as "Amount:
                // 1250.00".
                viewHolder.BillAmount.Text = "Amount: " + _BillPaymentHistoryList[position].TotalAmount.Replace(" ", "");
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.BillPaymentHistoryRecyclerView, parent, false);
                var vh = new BillPaymentsRecyclerViewHolder(itemView, OnClick);
                return vh;
            }

            private void OnClick(int position)
            {
                // Raises ItemClick only when a handler is attached, so earlier taps are ignored.
                if (ItemClick != null)
                {
                    ItemClick(this, position);
                }
            }
        }

        public class BillPaymentsRecyclerViewHolder : RecyclerView.ViewHolder
        {
            public RenrorenTextView BillName { get; set; }
            public RenrorenTextView BillDate { get; set; }
            public RenrorenTextView BillAmount { get; set; }

            public BillPaymentsRecyclerViewHolder(View itemview, Action<int> listener) : base(itemview)
            {
                BillName = itemview.FindViewById<RenrorenTextView>(Resource.Id.espotBillName);
                BillDate = itemview.FindViewById<RenrorenTextView>(Resource.Id.espotBillDate);
                BillAmount = itemview.FindViewById<RenrorenTextView>(Resource.Id.espotBillAmount);
                // LayoutPosition is read at tap time, so a recycled holder reports the row it
                // currently shows.
                itemview.Click += (sender, e) => listener(base.LayoutPosition);
            }
        }
    }
}
