/*
 * Shows the entries of ViewModel.MeterList in a list, revealed when the view model sends
 * RefreshAddMeterView or when the add button is tapped with both MeterName and MeterNumber filled
 * in. OnCreate binds the progress HUD to IsBusy, finds the description text, hides the list area,
 * subscribes to the message and wires the button; each trigger runs SetupView, which builds a
 * fresh adapter over the collection. A row tap passes from the view holder through the adapter's
 * ItemClick to PayBillCommand with the row position, and OnDestroy releases the subscription.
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
    public class PrepaidView : MvxActivity<PrepaidViewModel>
    {
        private IMvxMessenger _messenger;
        /// <summary>
        /// Returned by SubscribeOnMainThread and passed back to Unsubscribe in OnDestroy.
        /// </summary>
        private MvxSubscriptionToken _token;

        /// <summary>
        /// Hidden in OnCreate and shown by SetupView.
        /// </summary>
        private ScrollView _backgroundView;
        RecyclerView _addMeterRecyclerView;
        AddMeterRecyclerViewAdapter _addMeterRecyclerViewAdapter;
        RecyclerView.LayoutManager _addMeterLayoutManager;
        RenrorenTextView _descriptionTxt;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            RequestWindowFeature(Android.Views.WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.PrepaidLayout);

            var hud = new BindableHud(this);
            var set = this.CreateBindingSet<PrepaidView, PrepaidViewModel>();
            // HUD visibility follows the view model's IsBusy.
            set.Bind(hud).For(b => b.Visible).To(vm => vm.IsBusy);
            set.Apply();

            _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // The callback runs on the UI thread, which SetupView needs because it changes views.
            _token = _messenger.SubscribeOnMainThread<RefreshAddMeterView>(OnRefreshView);

            _descriptionTxt = FindViewById<RenrorenTextView>(Resource.Id.txtdescription);

            _backgroundView = FindViewById<ScrollView>(Resource.Id.scrollBackgroundView);
            _backgroundView.Visibility = ViewStates.Gone;

            AddMeterBtnInit();
        }

        void OnRefreshView(RefreshAddMeterView message)
        {
            SetupView();
        }

        void AddMeterBtnInit()
        {
            // The handler only checks view model values and rebuilds the list; it puts nothing
            // into MeterList itself.
            FindViewById<Button>(Resource.Id.btnAdd).Click += async (sender, e) =>
            {
                AddMeterView();
            };
        }

        void AddMeterView()
        {
            //Check the value of the MeterName and Number property if string is empty
            if (!string.IsNullOrWhiteSpace(ViewModel.MeterName) && !string.IsNullOrWhiteSpace(ViewModel.MeterNumber))
            {
                SetupView();
            }
        }

        /// <summary>
        /// Each call creates a new layout manager and adapter over the current MeterList and makes
        /// the list area visible.
        /// </summary>
        private void SetupView()
        {
            _backgroundView.Visibility = ViewStates.Visible;

            _addMeterRecyclerView = FindViewById<RecyclerView>(Resource.Id.addMeterRecyclerView);
            _addMeterRecyclerView.HasFixedSize = true;

            _addMeterLayoutManager = new LinearLayoutManager(this);
            _addMeterRecyclerView.SetLayoutManager(_addMeterLayoutManager);

            _addMeterRecyclerViewAdapter = new AddMeterRecyclerViewAdapter(ViewModel.MeterList);
            _addMeterRecyclerViewAdapter.ItemClick += OnItemClick;
            _addMeterRecyclerView.SetAdapter(_addMeterRecyclerViewAdapter);

            var dividerItemDecoration = new SimpleDividerItemDecoration(this);
            _addMeterRecyclerView.AddItemDecoration(dividerItemDecoration);

        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            _messenger.Unsubscribe<RefreshAddMeterView>(_token);

        }

        void OnItemClick(object sender, int position)
        {
            // The tapped row's position goes straight to PayBillCommand.
            ViewModel.PayBillCommand.Execute(position);
        }

        /// <summary>
        /// Keeps a reference to the view model's collection and reads it by index; it raises
        /// ItemClick with the tapped row's position.
        /// </summary>
        public class AddMeterRecyclerViewAdapter : RecyclerView.Adapter
        {
            public ObservableCollection<VerifyResponseData> addMeterData;
            public event EventHandler<int> ItemClick;
            public AddMeterRecyclerViewAdapter(ObservableCollection<VerifyResponseData> _addMeterData)
            {
                addMeterData = _addMeterData;
            }

            // Fill in the contents of the row (invoked by the layout manager):
            public override void OnBindViewHolder(ViewHolder holder, int position)
            {
                // The cast always matches because OnCreateViewHolder creates only
                // AddMeterRecyclerViewHolder; BillerCustomName fills the name view and
                // BillerDetails the number view.
                var addMeterDetails = holder as AddMeterRecyclerViewHolder;
                addMeterDetails.MeterName.Text = addMeterData[position].BillerCustomName;
                addMeterDetails.MeterNumber.Text = addMeterData[position].BillerDetails;
            }
            // Create a new row view (invoked by the layout manager):
            public override ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                //Setup the view holder:
                View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.PrepaidRowLayout, parent, false);

                //Setup the click event for the vew rows
                return new AddMeterRecyclerViewHolder(view, OnClick);
            }
            void OnClick(int position)
            {
                if (ItemClick != null)
                    ItemClick(this, position);
            }
            //Number of item in the list
            public override int ItemCount
            {
                get
                {
                    // Read from the collection on each call, so the count matches its current
                    // contents.
                    return addMeterData.Count;
                }
            }
        }
        /// <summary>
        /// Caches a row's two text views; the click handler reads LayoutPosition when tapped, so a
        /// recycled holder reports the row it currently shows.
        /// </summary>
        public class AddMeterRecyclerViewHolder : RecyclerView.ViewHolder
        {
            public RenrorenTextView MeterName { get; set; }
            public RenrorenTextView MeterNumber { get; set; }

            //Setup the holder and assign each subview of the row layout to its control:
            public AddMeterRecyclerViewHolder(View itemview, Action<int> listener) : base(itemview)
            {
                MeterName = itemview.FindViewById<RenrorenTextView>(Resource.Id.meterName);
                MeterNumber = itemview.FindViewById<RenrorenTextView>(Resource.Id.meterNumber);

                //Setup the click event for the view row
                itemview.Click += (sender, e) => listener(base.LayoutPosition);
            }
        }
    }
}
