/*
 * Shows a list of bills once the view model signals it is ready, and lets the user open a bill,
 * scan an easy-pay barcode into a text field and see a logo fetched from a URL. OnCreate binds the
 * progress HUD to IsBusy, hides the content and subscribes to RefreshBillView. Each such message
 * runs SetupView, which builds the list from ViewModel.BillList, loads the logo and wires the scan
 * button. A row tap travels from the view holder through the adapter's ItemClick event to
 * BillDetailsCommand with the row position, and OnDestroy releases the subscription.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Support.V7.Widget;
using System;
using MvvmCross;
using MvvmCross.Platforms.Android.Views;
using Renroren.ViewModels.BillPayments;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Plugin.Messenger;
using Renroren.Droid.Controls;
using static Android.Support.V7.Widget.RecyclerView;
using Android.Graphics;
using Renroren.Models.BillPayment;
using System.Collections.ObjectModel;
using System.Net;
using Renroren.Helpers;
using System.Threading.Tasks;
using Android.Content;
using System.IO.Compression;
using ZXing.Mobile;
using ZXing;
using ZXing.Net.Mobile.Android;
using Android.Support.Design.Widget;

namespace Renroren.Droid.Views.BillPayments
{
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.StateHidden | SoftInput.AdjustResize, Theme = "@style/AppTheme.Forms", ResizeableActivity = true)]
    public class PayBillsView : MvxActivity<PayBillsViewModel>
    {
        private IMvxMessenger _messenger;
        /// <summary>
        /// Keeps the RefreshBillView subscription; passing it back to Unsubscribe in OnDestroy
        /// stops messages reaching a destroyed activity.
        /// </summary>
        private MvxSubscriptionToken _token;

        /// <summary>
        /// Hidden in OnCreate and made visible only by SetupView, so the content appears only after
        /// the first refresh message.
        /// </summary>
        private ScrollView _backgroundView;
        RecyclerView _billRecyclerView;
        BillRecyclerViewAdapter _billRecyclerViewAdapter;
        RecyclerView.LayoutManager _billLayoutManager;
        /// <summary>
        /// Looked up in SetupView before Scan wires the button whose scan result is written here.
        /// </summary>
        TextInputEditText easy_pay_number;
        ImageView ImageLogo;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            RequestWindowFeature(Android.Views.WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.PayBillsLayout);

            // The HUD's Visible property follows the view model's IsBusy, so it shows while the
            // view model is working.
            var hud = new BindableHud(this);
            var set = this.CreateBindingSet<PayBillsView, PayBillsViewModel>();
            set.Bind(hud).For(b => b.Visible).To(vm => vm.IsBusy);
            set.Apply();

            _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // SubscribeOnMainThread runs OnRefreshView on the UI thread, which SetupView needs
            // because it changes views.
            _token = _messenger.SubscribeOnMainThread<RefreshBillView>(OnRefreshView);

            ImageLogo = FindViewById<ImageView>(Resource.Id.ImageLogo);

            _backgroundView = FindViewById<ScrollView>(Resource.Id.scrollBackgroundView);
            _backgroundView.Visibility = ViewStates.Gone;
        }

        void OnRefreshView(RefreshBillView message)
        {
            SetupView();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            _messenger.Unsubscribe<RefreshBillView>(_token);
        }

        private void SetupView()
        {
            _backgroundView.Visibility = ViewStates.Visible;

            _billRecyclerView = FindViewById<RecyclerView>(Resource.Id.billRecyclerView);
            _billRecyclerView.HasFixedSize = true;

            _billLayoutManager = new Android.Support.V7.Widget.LinearLayoutManager(this);
            _billRecyclerView.SetLayoutManager(_billLayoutManager);

            _billRecyclerViewAdapter = new BillRecyclerViewAdapter(ViewModel.BillList);
            _billRecyclerViewAdapter.ItemClick += OnItemClick;
            _billRecyclerView.SetAdapter(_billRecyclerViewAdapter);

            var dividerItemDecoration = new SimpleDividerItemDecoration(this);
            _billRecyclerView.AddItemDecoration(dividerItemDecoration);

            // Both branches show the bundled splash logo first; with a URL the download replaces
            // it only when bytes arrive, so the placeholder stays if the download fails.
            if (!string.IsNullOrWhiteSpace(ViewModel.ImageUrl))
            {
                ImageLogo.SetImageResource(Resource.Mipmap.splash_logo);
                DownloadImageLogoBackgroundAsync(ViewModel.ImageUrl);
            }
            else
            {
                ImageLogo.SetImageResource(Resource.Mipmap.splash_logo);
            }

            // The scanner library is initialised with the application before ScanEasyPayNumber
            // creates any MobileBarcodeScanner.
            MobileBarcodeScanner.Initialize(Application);
            easy_pay_number = FindViewById<TextInputEditText>(Resource.Id.txtEasyPayNumber);

            //Scan easy pay number
            Scan();
        }

        /// <summary>
        /// position is the holder's layout position at tap time, passed unchanged to the command.
        /// </summary>
        void OnItemClick(object sender, int position)
        {
            ViewModel.BillDetailsCommand.Execute(position);
        }

        #region Scan Easy Pay Number
        private void Scan()
        {

            // With permissions already granted the scan starts at once; otherwise they are
            // requested and checked again, and if they are still missing the tap does nothing.
            FindViewById<LinearLayout>(Resource.Id.scanEasyPayLayout).Click += async (e, o) =>
            {
                if (!PermissionsHandler.NeedsPermissionRequest(this))
                {
                    await ScanEasyPayNumber();
                    return;
                }
                await PermissionsHandler.RequestPermissionsAsync(this);

                // permission was granted, don't need to ask again
                if (!PermissionsHandler.NeedsPermissionRequest(this))
                {
                    await ScanEasyPayNumber();
                    return;
                }

            };
        }

        private async Task ScanEasyPayNumber()
        {
            var options = new MobileBarcodeScanningOptions { AutoRotate = false };
            var scanner = new MobileBarcodeScanner();

            // Awaits the scanner screen; a null result means nothing was read and leaves both the
            // field and EasyPayEntry unchanged.
            var result = await scanner.Scan(options);

            if (result == null)
            {
                return;
            }

            //Set scanned value to EasyPayNumber
            easy_pay_number.Text = result.Text;
            ViewModel.EasyPayEntry = result.Text;
        }
        #endregion


        #region Download Image From Url Cache in DB
        /// <summary>
        /// Declared async void, so callers cannot await it and failures are caught inside. The
        /// database copy is looked up by ViewModel.ImageUrl, the same value SetupView passes in; on
        /// a hit its bytes are decoded and shown with no network call.
        /// </summary>
        private async void DownloadImageLogoBackgroundAsync(string imageUrl)
        {
            var obj = await ImageDownloadHelper.GetObjectFromDatabase(this.ViewModel.ImageUrl);
            int cachedTimeInHours = 1;

            if (obj != null)
            {
                var imageBitmap = BitmapFactory.DecodeByteArray(obj, 0, obj.Length);
                ImageLogo.SetImageBitmap(imageBitmap);
                return;
            }
            
            // On a miss the bytes are downloaded, stored under the URL with 1 as
            // cachedTimeInHours, then decoded and shown; any exception is written to the console
            // and the placeholder logo stays.
            var client = new WebClient();
            byte[] content = null;

            try
            {
                content = await client.DownloadDataTaskAsync(imageUrl);
                ImageDownloadHelper.InsertObjectIntoDatabase(this.ViewModel.ImageUrl, content, cachedTimeInHours);
                var imageBitmap = BitmapFactory.DecodeByteArray(content, 0, content.Length);
                ImageLogo.SetImageBitmap(imageBitmap);
            }
            catch (TaskCanceledException)
            {
                Console.WriteLine("Task Canceled!");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
        #endregion

        /// <summary>
        /// Holds a reference to the view model's collection and reads it by index; it has one row
        /// type and raises ItemClick with the tapped row's position.
        /// </summary>
        public class BillRecyclerViewAdapter : RecyclerView.Adapter
        {
            public ObservableCollection<VerifyResponseData> billData;
            public event EventHandler<int> ItemClick;
            public  BillRecyclerViewAdapter(ObservableCollection<VerifyResponseData> _billData)
            {
                billData = _billData;
            }

            // Fill in the contents of the row (invoked by the layout manager):
            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var billRecyclerHolder = holder as BillRecyclerViewHolder;
                billRecyclerHolder.BillPaymentName.Text = billData[position].BillerCustomName;
            }
            // Create a new row view (invoked by the layout manager):
            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                //Setup the view holder:
                View view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.PayBillRowLayout, parent, false);

                //Setup the click event for the vew rows
                return new BillRecyclerViewHolder(view, OnClick);
            }
            void OnClick(int position)
            {
                if (ItemClick != null)
                    ItemClick(this, position);
            }

            /// <summary>
            /// Count is read on each call, so it reflects the collection as it is when the layout
            /// asks.
            /// </summary>
            public override int ItemCount
            {
                get
                {
                    return billData.Count;
                }
            }
        }

        public class BillRecyclerViewHolder : RecyclerView.ViewHolder
        {
            public RenrorenTextView BillPaymentName { get; set; }

            //Setup the holder and assign each subview of the row layout to its control:
            public BillRecyclerViewHolder(View itemview, Action<int> listener) : base(itemview)
            {
                // The name view is looked up once per holder; the click handler reads
                // LayoutPosition at tap time, so a recycled holder reports the row it currently
                // shows.
                BillPaymentName = itemview.FindViewById<RenrorenTextView>(Resource.Id.billerCustomName);

                //Setup the click event for the view row
                itemview.Click += (sender, e) => listener(base.LayoutPosition);
            }
        }
    }
}
