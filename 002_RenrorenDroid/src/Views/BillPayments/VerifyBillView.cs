/*
 * Shows a bill's details together with an amount field limited to decimals with two fraction
 * digits. The details area stays hidden until a RefreshBillDetails message arrives on the main
 * thread. The handler then builds the recycler view with an adapter over
 * ViewModel.BillDetailsList, in which each "name|value" string becomes one BillDetailsItem row. A
 * busy overlay follows the view model's IsBusy through a binding.
 */
using System;
using System.Collections.ObjectModel;
using Android.App;
using Android.Content.PM;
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
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Plugin.Messenger;

namespace Renroren.Droid.Views.BillPayments
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/AppTheme.Forms", ResizeableActivity = true, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateAlwaysHidden)]
    public class VerifyBillView : MvxActivity<VerifyBillViewModel>
    {
        private TextInputEditText _textInputEditText;
        private ScrollView _backgroundView;
        private IMvxMessenger _messenger;
        private MvxSubscriptionToken _token;
        private RecyclerView _billDetailsRecyclerView;
        private BillDetailsRecyclerViewAdapter _billDetailsRecyclerViewAdapter;
        private RecyclerView.LayoutManager _billDetailsLayoutManager;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.VerifyBillView);
            _textInputEditText = FindViewById<TextInputEditText>(Resource.Id.amount);
            // The filter runs on every edit, so any edit that would produce text outside the
            // pattern is discarded before it reaches the field.
            _textInputEditText.SetFilters(new IInputFilter[] { new DecimalFilter(2) });

            BindableHud _HudView = new BindableHud(this);

            _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // The subscription token is held in a field for the life of the activity.
            _token = _messenger.SubscribeOnMainThread<RefreshBillDetails>(OnRefreshView);

            var set = this.CreateBindingSet<VerifyBillView, VerifyBillViewModel>();
            set.Bind(_HudView).For(b => b.Visible).To(vm => vm.IsBusy);
            set.Apply();

            _backgroundView = FindViewById<ScrollView>(Resource.Id.backgroundPaymentView);
            // The details area stays invisible until OnRefreshView runs for the first message.
            _backgroundView.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Each message creates a new layout manager and adapter over the current BillDetailsList,
        /// so the rows reflect the list as it stands when the message arrives.
        /// </summary>
        private void OnRefreshView(RefreshBillDetails message)
        {
            _backgroundView.Visibility = ViewStates.Visible;
            _billDetailsRecyclerView = FindViewById<RecyclerView>(Resource.Id.billDetailsRecyclerView);
            _billDetailsRecyclerView.HasFixedSize = true;
            _billDetailsLayoutManager = new LinearLayoutManager(this);
            _billDetailsRecyclerView.SetLayoutManager(_billDetailsLayoutManager);
            _billDetailsRecyclerViewAdapter = new BillDetailsRecyclerViewAdapter(ViewModel.BillDetailsList);
            _billDetailsRecyclerView.SetAdapter(_billDetailsRecyclerViewAdapter);

        }
        /// <summary>
        /// Keeps an edit only when the resulting field text is a partial or complete decimal with
        /// at most the configured number of fraction digits.
        /// </summary>
        public class DecimalFilter : Java.Lang.Object, IInputFilter
        {
            /// <summary>
            /// The constructor always replaces this initial value.
            /// </summary>
            string regex = @"[-+]?[0-9]+((\.[0-9]{0,"+1+"})?)||(\\.)?";

            public DecimalFilter(int digitsAfterZero)
            {
                // The pattern is anchored at both ends, with an optional sign, zero or more
                // digits, then '.' or ',' and up to digitsAfterZero digits. In-progress input such
                // as "-", ".5" or ",2" passes, "-1.25" passes, and "1.255" fails.
                regex = "^[-+]?[0-9]*([.,][0-9]{0," + digitsAfterZero + "})?$";
            }
            public Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
            {
                // This is the text the field would hold after the edit. For example, with dest
                // "7.5", inserting "0" at dstart = dend = 3 gives "7.50", which is accepted.
                string result = dest.ToString().Substring(0, dstart)
                    + source.ToString().Substring(start, end - start)
                    + dest.ToString().Substring(dend);
                if (System.Text.RegularExpressions.Regex.IsMatch(result, regex)
                    || result.Equals(""))
                {
                    // Returning source keeps the inserted text exactly as typed, while the empty
                    // string below cancels the insertion.
                    return new Java.Lang.String(source.ToString());
                }
                return new Java.Lang.String(string.Empty);
            }
        }

        /// <summary>
        /// Maps "name|value" strings to BillDetailsItem rows and raises ItemClick with a tapped
        /// row's position.
        /// </summary>
        public class BillDetailsRecyclerViewAdapter : RecyclerView.Adapter
        {
            public ObservableCollection<string> BillDetailsList;
            public event EventHandler<int> ItemClick;
            public BillDetailsRecyclerViewAdapter(ObservableCollection<string> data)
            {
                BillDetailsList = data;
            }

            public override int ItemCount => BillDetailsList.Count;

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var itemHolder = holder as BillDetailsRecyclerViewHolder;

                // For example, "Due amount|45.00" fills HeaderName with "Due amount" and
                // HeaderValue with "45.00". An entry without '|' leaves no index 1, and anything
                // after a second '|' is ignored.
                string[] destructString = BillDetailsList[position].Split('|');

                itemHolder.HeaderName.Text = destructString[0];
                itemHolder.HeaderValue.Text = destructString[1];
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                // The parent supplies layout parameters, while attachToRoot is false because the
                // RecyclerView attaches the row itself.
                View itemView = LayoutInflater
                    .From(parent.Context)
                    .Inflate(Resource.Layout.BillDetailsItem, parent, false);


                BillDetailsRecyclerViewHolder item = new BillDetailsRecyclerViewHolder(itemView, OnClick);
                return item;
            }
            /// <summary>
            /// The event is raised only when a subscriber exists.
            /// </summary>
            void OnClick(int position)
            {
                if (ItemClick != null)
                    ItemClick(this, position);
            }
        }

        public class BillDetailsRecyclerViewHolder : RecyclerView.ViewHolder
        {
            public RenrorenTextView HeaderName { get; set; }
            public RenrorenTextView HeaderValue { get; set; }
            public BillDetailsRecyclerViewHolder(View itemview, Action<int> listener) : base(itemview)
            {
                HeaderName = itemview.FindViewById<RenrorenTextView>(Resource.Id.HeaderName);
                HeaderValue = itemview.FindViewById<RenrorenTextView>(Resource.Id.HeaderValue);
                // The position is read when the click happens, so it stays correct after the
                // holder is recycled for a different row.
                itemview.Click += (sender, e) => listener(base.LayoutPosition);

            }
        }
    }
}
