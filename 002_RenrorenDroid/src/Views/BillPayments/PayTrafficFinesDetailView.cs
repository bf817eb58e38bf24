/*
 * Shows a traffic fine's details as a list of name and value rows, kept hidden until a
 * RefreshTrafficFineDetailView message arrives on the main thread. The message handler reveals the
 * scroll view and wires the recycler view to a linear layout manager and a new adapter over
 * ViewModel.TrafficFineDetailsList. Each string in that list has the form "name|value" and fills
 * the two text views of a BillDetailsItem row. A busy overlay follows the view model's IsBusy
 * through a binding.
 */
using System;
using System.Collections.ObjectModel;
using Android.App;
using Android.Content.PM;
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

namespace Renroren.Droid.Views.BillPayments
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait,Theme = "@style/AppTheme.Forms", ResizeableActivity = true, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateAlwaysHidden)]
    public class PayTrafficFinesDetailView : MvxActivity<PayTrafficFinesDetailViewModel>
    {
        private ScrollView _backgroundView;
        private IMvxMessenger _messenger;
        private MvxSubscriptionToken _token;
        private RecyclerView _trafficFineRecyclerView;
        private TrafficFineRecyclerViewAdapter _trafficFineRecyclerViewAdapter;
        private RecyclerView.LayoutManager _trafficFineLayoutManager;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.PayTrafficFinesDetailView);

            BindableHud _HudView = new BindableHud(this);

            _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // The token returned by the subscription is kept in a field for the life of the
            // activity.
            _token = _messenger.SubscribeOnMainThread<RefreshTrafficFineDetailView>(OnRefreshView);

            var set = this.CreateBindingSet<PayTrafficFinesDetailView, PayTrafficFinesDetailViewModel>();
            set.Bind(_HudView).For(b => b.Visible).To(vm => vm.IsBusy);
            set.Apply();

            _backgroundView = FindViewById<ScrollView>(Resource.Id.backgroundPaymentView);
            _backgroundView.Visibility = ViewStates.Gone;
        }
        /// <summary>
        /// Each message builds a fresh layout manager and adapter and replaces the previous ones.
        /// The adapter reads the collection's current count but does not react to its change
        /// events, so it is a new message that redraws the list.
        /// </summary>
        private void OnRefreshView(RefreshTrafficFineDetailView message)
        {
            _backgroundView.Visibility = ViewStates.Visible;
            _trafficFineRecyclerView = FindViewById<RecyclerView>(Resource.Id.trafficfineRecyclerView);
            // HasFixedSize tells the RecyclerView that changes to its items do not change its own
            // size, so it can skip a full re-layout.
            _trafficFineRecyclerView.HasFixedSize = true;
            _trafficFineLayoutManager = new LinearLayoutManager(this);
            _trafficFineRecyclerView.SetLayoutManager(_trafficFineLayoutManager);
            _trafficFineRecyclerViewAdapter = new TrafficFineRecyclerViewAdapter(ViewModel.TrafficFineDetailsList);
            _trafficFineRecyclerView.SetAdapter(_trafficFineRecyclerViewAdapter);

        }
        /// <summary>
        /// Maps each "name|value" string to a row and raises ItemClick with the tapped row's
        /// position.
        /// </summary>
        public class TrafficFineRecyclerViewAdapter : RecyclerView.Adapter
        {
            public ObservableCollection<string> TrafficFineDetailsList;
            public event EventHandler<int> ItemClick;
            public TrafficFineRecyclerViewAdapter(ObservableCollection<string> data)
            {
                TrafficFineDetailsList = data;
            }

            public override int ItemCount => TrafficFineDetailsList.Count;

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                // The cast always succeeds here, because OnCreateViewHolder only creates
                // TrafficFineRecyclerViewHolder instances.
                var itemHolder = holder as TrafficFineRecyclerViewHolder;

                // For example, "Fine number|12345" splits into ["Fine number", "12345"]. Each
                // entry needs at least one '|' or index 1 is out of range, and any text after a
                // second '|' is ignored.
                string[] destructString = TrafficFineDetailsList[position].Split('|');

                itemHolder.HeaderName.Text = destructString[0];
                itemHolder.HeaderValue.Text = destructString[1];
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                // attachToRoot is false because the RecyclerView adds the row to its parent
                // itself. The parent is still passed so the row's layout parameters are resolved.
                View itemView = LayoutInflater
                    .From(parent.Context)
                    .Inflate(Resource.Layout.BillDetailsItem, parent, false);


                TrafficFineRecyclerViewHolder item = new TrafficFineRecyclerViewHolder(itemView, OnClick);
                return item;
            }
            /// <summary>
            /// With no subscriber attached, a tap does nothing.
            /// </summary>
            void OnClick(int position)
            {
                if (ItemClick != null)
                    ItemClick(this, position);
            }
        }

        public class TrafficFineRecyclerViewHolder : RecyclerView.ViewHolder
        {
            public RenrorenTextView HeaderName { get; set; }
            public RenrorenTextView HeaderValue { get; set; }
            public TrafficFineRecyclerViewHolder(View itemview, Action<int> listener) : base(itemview)
            {
                HeaderName = itemview.FindViewById<RenrorenTextView>(Resource.Id.HeaderName);
                HeaderValue = itemview.FindViewById<RenrorenTextView>(Resource.Id.HeaderValue);
                // LayoutPosition is read at click time, so a holder reused for another row reports
                // the row it currently shows.
                itemview.Click += (sender, e) => listener(base.LayoutPosition);

            }
        }
    }

}
