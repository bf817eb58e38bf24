/*
 * Shows a bill-payment detail screen whose content stays hidden until the view model sends data.
 * OnCreate binds a progress HUD to IsBusy, limits the amount field to two decimal places with
 * DecimalFilter, hides the scroll container and subscribes to RefreshDstvDetailView messages. Each
 * message makes OnRefreshView reveal the container and attach a new adapter over
 * ViewModel.DSTVDetailsList. Each row is a "name|value" string split across two text views, and
 * row clicks pass from the view holder to the adapter's ItemClick event.
 */
using System;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using Renroren.Droid.Controls;
using Renroren.Models.BillPayment;
using Renroren.ViewModels.BillPayments;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Plugin.Messenger;

namespace Renroren.Droid.Views.BillPayments
{
    [Activity(Theme = "@style/AppTheme.Forms",
               ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait,
               WindowSoftInputMode = SoftInput.AdjustPan | SoftInput.StateAlwaysHidden,
               ResizeableActivity = true)]
    public class PayDstvAndBoxofficeDetailView : MvvmCross.Platforms.Android.Views.MvxActivity<PayDstvAndBoxofficeDetailViewModel>
    {
       #region #1. Available Variables
        /// <summary>
        /// Root scroll view of the details; it is hidden in OnCreate and shown on the first
        /// refresh.
        /// </summary>
        ScrollView _backgroundView;
        IMvxMessenger _messenger;
        MvxSubscriptionToken _token;


        private RecyclerView _dstvRecyclerView;
        private TranactionStatusRecyclerViewAdapter _dstvRecyclerViewAdapter;
        private RecyclerView.LayoutManager _dstvLayoutManager;
        TextInputEditText _textInputEditText;

        #endregion

        #region #2. Override Methods
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Create your application here
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.pay_dstv_boxoffice_detail_view);
            var progressDialog = new BindableHud(this);
            _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            _token = _messenger.SubscribeOnMainThread<RefreshDstvDetailView>(OnRefreshView);

            var set = this.CreateBindingSet<PayDstvAndBoxofficeDetailView, PayDstvAndBoxofficeDetailViewModel>();
            set.Bind(progressDialog).For(v => v.Visible).To(vm => vm.IsBusy);
             set.Apply();

            _textInputEditText = FindViewById<TextInputEditText>(Resource.Id.pay_dstv_amount_input_layout);
            // With 2, the filter accepts "12.34" or "12,34" but rejects "12.345".
            _textInputEditText.SetFilters(new IInputFilter[] { new DecimalFilter(2) });

            _backgroundView = FindViewById<ScrollView>(Resource.Id.payDstvContainerContent);
            _backgroundView.Visibility = ViewStates.Gone;
        }

        private void OnRefreshView(RefreshDstvDetailView message)
        {
            _backgroundView.Visibility = ViewStates.Visible;
            _dstvRecyclerView = FindViewById<RecyclerView>(Resource.Id.dstv_recycler_view);
            _dstvRecyclerView.HasFixedSize = true;
            _dstvLayoutManager = new LinearLayoutManager(this);
            _dstvRecyclerView.SetLayoutManager(_dstvLayoutManager);
            // A new adapter is created on every refresh, holding the list instance that
            // ViewModel.DSTVDetailsList refers to at that moment.
            _dstvRecyclerViewAdapter = new TranactionStatusRecyclerViewAdapter(ViewModel.DSTVDetailsList);

            _dstvRecyclerView.SetAdapter(_dstvRecyclerViewAdapter);
        }
        #endregion

        #region #3. Helper Classes

        /// <summary>
        /// An input filter that only allows edits leaving the field empty or holding a signed
        /// decimal with a limited number of fraction digits.
        /// </summary>
        public class DecimalFilter : Java.Lang.Object, IInputFilter
         {
        String regex = "[-+]?[0-9]+((\\.[0-9]{0," + 1 + "})?)||(\\.)?";
        public DecimalFilter(int digitsAfterZero)
        {
            // With digitsAfterZero = 2 the pattern is ^[-+]?[0-9]+([.,][0-9]{0,2})?$: at least one
            // digit first, then an optional dot or comma followed by up to two digits. A lone sign
            // or a leading separator does not match.
            regex = "^[-+]?[0-9]+([.,][0-9]{0,"+ digitsAfterZero + "})?$";

        }
        public  Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
        {
            string destText = dest.ToString();
            // Rebuilds the text as it would read after the edit: the prefix of dest, the inserted
            // slice of source, then dest from dend onward. For example, dest "12.3" with "4" typed
            // at the end (dstart = dend = 4) gives "12.34".
            string result = destText.Substring(0, dstart) + source.ToString().Substring(start, end - start) + destText.Substring(dend);
            // An empty result is allowed so the field can be cleared. Returning the source keeps
            // the edit and returning "" drops it, so typing "5" after "12.34" is discarded.
            if (Regex.IsMatch(result, regex) || result.Equals(""))
                return new Java.Lang.String(source.ToString());

            return new Java.Lang.String("");
        }
        }


        public class TranactionStatusRecyclerViewAdapter : RecyclerView.Adapter
        {
            public ObservableCollection<string> DSTVDetailsList;

            public event EventHandler<int> ItemClick;
            public TranactionStatusRecyclerViewAdapter(ObservableCollection<string> data)
            {
                DSTVDetailsList = data;
            }

            public override int ItemCount => DSTVDetailsList.Count;

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var myHolder = holder as DstvRecyclerViewHolder;
                // Each entry must contain at least one '|': "Amount|100" shows "Amount" and "100",
                // and any part after a second '|' is ignored.
                var bindValue = DSTVDetailsList[position].Split('|');
                myHolder.HeaderName.Text = bindValue[0];
                myHolder.HeaderValue.Text = bindValue[1];
            }
            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.transactionstatus_recyclerview_iteminfo_layout, parent, false);
                DstvRecyclerViewHolder viewHolder = new DstvRecyclerViewHolder(itemView, OnClick);
                return viewHolder;
            }

            void OnClick(int position)
            {
                if (ItemClick != null)
                    ItemClick(this, position);
            }

            #region RecyclerViewHolder
        }
        public class DstvRecyclerViewHolder : RecyclerView.ViewHolder
        {
            public RenrorenTextView HeaderName { get; set; }
            public RenrorenTextView HeaderValue { get; set; }

            public DstvRecyclerViewHolder(View itemview, Action<int> listener) : base(itemview)
            {
                HeaderName = itemview.FindViewById<RenrorenTextView>(Resource.Id.transactionstatus_item_header_name);
                HeaderValue = itemview.FindViewById<RenrorenTextView>(Resource.Id.transactionstatus_item_header_value);

                // LayoutPosition is read at click time, so the position reflects the current
                // layout rather than the one at creation.
                itemview.Click += (sender, e) => listener(LayoutPosition);
            }
        }
            #endregion
            #endregion
        }
       
}
