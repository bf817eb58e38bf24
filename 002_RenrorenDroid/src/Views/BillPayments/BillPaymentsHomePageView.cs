/*
 * Shows a list of bill-payment types in an Android activity and turns taps into view-model
 * commands. OnCreate binds a busy overlay to the view model's IsBusy, subscribes to
 * RefreshBillPaymentHomeView on the main thread and hides the content. Each such message then
 * shows the content and builds the list over ViewModel.BillPaymentList. The nested adapter fills
 * rows from that collection and looks up each image in a local store keyed by its URL. When the
 * image is absent, it downloads it, shrinks it to a 300 by 300 WebP, stores it and shows it if the
 * row still holds that item. Row taps pass from the holder through the adapter's ItemClick to
 * BillTypeCommand with the row position, while the close button and Back both run FinishCommand.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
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
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Net;
using System.Threading.Tasks;
using Console = System.Console;
using Exception = System.Exception;
using TaskCanceledException = System.Threading.Tasks.TaskCanceledException;
using Activity = Android.App.Activity;
using Bitmap = Android.Graphics.Bitmap;

namespace Renroren.Droid.Views.BillPayments
{
    [Activity(ResizeableActivity = true, ScreenOrientation = ScreenOrientation.Portrait
        , Theme = "@style/AppTheme.Forms", WindowSoftInputMode = SoftInput.StateHidden | SoftInput.AdjustResize)]
    public class BillPaymentsHomePageView : MvxActivity<BillPaymentsHomePageViewModel>
    {
        private IMvxMessenger _messenger;
        /// <summary>
        /// Kept so OnDestroy can drop the subscription; until then every refresh message reaches
        /// OnRefreshView.
        /// </summary>
        private MvxSubscriptionToken _token;

        /// <summary>
        /// Root content view, hidden in OnCreate and made visible only by a refresh message, so
        /// nothing shows before the list is built.
        /// </summary>
        private ScrollView _backgroundView;
        private ImageButton _headerCloseButton;
        private RecyclerView _billPaymentRecyclerView;
        private BillPaymentRecyclerViewAdapter _billPaymentRecyclerViewAdapter;
        private RecyclerView.LayoutManager _babyclubMenuLayoutManager;

        /// <summary>
        /// Any exception during setup, including from base.OnCreate or a view id not found, is
        /// logged at error level and not rethrown, so the fields assigned before it stay set and
        /// later ones stay null.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                RequestWindowFeature(WindowFeatures.NoTitle);
                SetContentView(Resource.Layout.BillPaymentsHomePageView);

                var hudController = new BindableHud(this);
                // The overlay's Visible follows IsBusy for the life of the activity, so the view
                // model shows or hides it just by setting IsBusy.
                var set = this.CreateBindingSet<BillPaymentsHomePageView, BillPaymentsHomePageViewModel>();
                set.Bind(hudController)
                    .For(b => b.Visible)
                    .To(vm => vm.IsBusy);
                set.Apply();

                _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
                // SubscribeOnMainThread delivers each message on the UI thread, which SetupView
                // needs because it touches views.
                _token = _messenger.SubscribeOnMainThread<RefreshBillPaymentHomeView>(OnRefreshView);

                _backgroundView = FindViewById<ScrollView>(Resource.Id.transparentBackgroundHome);
                _backgroundView.Visibility = ViewStates.Gone;
                _headerCloseButton = FindViewById<ImageButton>(Resource.Id.headerCloseButton);
                _headerCloseButton.Click += (sender, args) =>
                {
                    ViewModel.FinishCommand.Execute();
                };
            }
            catch (Exception e)
            {
                new Logger().LogMessage(e.Message, LogMessageType.Error);
            }
        }

        void OnRefreshView(RefreshBillPaymentHomeView message)
        {
            SetupView();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Ends the message subscription so no further refresh reaches this activity's views.
            _messenger.Unsubscribe<RefreshBillPaymentHomeView>(_token);
        }

        /// <summary>
        /// Runs on every refresh message and builds a fresh adapter each time, so the list reflects
        /// the collection ViewModel.BillPaymentList refers to at that moment; HasFixedSize tells
        /// RecyclerView that item changes don't change the list's own size.
        /// </summary>
        private void SetupView()
        {
            _backgroundView.Visibility = ViewStates.Visible;
            _billPaymentRecyclerView = FindViewById<RecyclerView>(Resource.Id.billPaymentRecyclerView);
            _billPaymentRecyclerView.HasFixedSize = true;

            _babyclubMenuLayoutManager = new LinearLayoutManager(this);
            _billPaymentRecyclerView.SetLayoutManager(_babyclubMenuLayoutManager);
            _billPaymentRecyclerViewAdapter = new BillPaymentRecyclerViewAdapter(ViewModel.BillPaymentList, this);
            _billPaymentRecyclerViewAdapter.ItemClick += OnItemClick;
            _billPaymentRecyclerView.SetAdapter(_billPaymentRecyclerViewAdapter);
            SimpleDividerItemDecoration simpleDividerItemDecoration = new SimpleDividerItemDecoration(this);
            _billPaymentRecyclerView.AddItemDecoration(simpleDividerItemDecoration);
        }

        public override void OnBackPressed()
        {
            // FinishCommand runs before base.OnBackPressed finishes the activity, so Back and the
            // close button reach the same view-model step.
            ViewModel.FinishCommand.Execute();
            base.OnBackPressed();
        }

        private void OnItemClick(object sender, int position)
        {
            // position is the row's layout position at tap time, an index into
            // ViewModel.BillPaymentList as the adapter shows it.
            ViewModel.BillTypeCommand.Execute(position);
        }
        /// <summary>
        /// Binds BillPaymentItem rows and drives the image lookup, download and store; context must
        /// be an Activity, because the download callback casts it to one to reach the UI thread.
        /// </summary>
        public class BillPaymentRecyclerViewAdapter : RecyclerView.Adapter
        {
            private ObservableCollection<BillPaymentItem> _billPaymentList;
            private readonly Context _context;

            public BillPaymentRecyclerViewAdapter(ObservableCollection<BillPaymentItem> billPaymentList, Context context)
            {
                _billPaymentList = billPaymentList;
                _context = context;
            }

            public event EventHandler<int> ItemClick;

            /// <summary>
            /// Reads Count live, so the row count follows the shared collection.
            /// </summary>
            public override int ItemCount => _billPaymentList.Count;

            /// <summary>
            /// async void, so RecyclerView does not wait for it and the holder may be recycled for
            /// another row while the store lookup is awaited.
            /// </summary>
            public override async void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {

                var viewHolder = holder as BillPaymentRecyclerViewHolder;

                var image = await ImageDownloadHelper.GetObjectFromDatabase(_billPaymentList[position].ImageUrl);
                // Stale-bind guard: if a holder bound for position 3 is rebound to position 12
                // during the await, AdapterPosition is 12 and this call stops without touching
                // image or text.
                if (viewHolder.AdapterPosition != position)
                {
                    return;
                }
                if(image != null)
                {
                    var bitmapImage = BitmapFactory.DecodeByteArray(image, 0, image.Length);
                    viewHolder.BillPaymentImage.SetImageBitmap(bitmapImage);
                }
                else
                {
                    // The placeholder shows at once; the download runs in the background and
                    // replaces it only when it succeeds and the holder still shows this position.
                    viewHolder.BillPaymentImage.SetImageResource(Resource.Drawable.imgOutlinePlaceholder);
                    BeginDownloadingImageAsync(_billPaymentList[position], position, holder);
                }

                viewHolder.BillPaymentTitle.Text = _billPaymentList[position].Title;
                viewHolder.BillPaymentDiscription.Text = _billPaymentList[position].Summary;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.BillPaymentRecyclerView, parent, false);
                var vh = new BillPaymentRecyclerViewHolder(itemView, OnClick);
                return vh;
            }

            private void OnClick(int position)
            {
                // The null-conditional call makes taps before any handler is attached do nothing.
                ItemClick?.Invoke(this, position);
            }

            /// <summary>
            /// Fire-and-forget: any exception, including a decode failure thrown from
            /// ImageCompressor, is caught below and the row keeps its placeholder.
            /// </summary>
            private async void BeginDownloadingImageAsync(BillPaymentItem item, int position,
            RecyclerView.ViewHolder holder)
            {
                try
                {
                    byte[] data = null;
                    var cachedTimeInHours = 1;
                    var result = await GetImageData(item);
                    data = result;
                    if (data != null)
                    {
                        // Newtonsoft writes a byte array as a base64 string, so the item holds the
                        // compressed image as text, and it is deserialised back to the same bytes
                        // below.
                        item.BillPaymentImageBarcode = JsonConvert.SerializeObject(data);
                    }

                    ((Activity)_context).RunOnUiThread(() =>
                    {
                        // Runs on the UI thread through the Activity, so the store insert and the
                        // view update happen there; holder is the one passed at bind time and may
                        // since show another row.
                        var viewHolder = holder as BillPaymentRecyclerViewHolder;

                        if(item.BillPaymentImageBarcode!= null)
                        {
                            // Stores the compressed bytes under the image URL with
                            // cachedTimeInHours of 1, so a later bind of the same URL can find
                            // them through GetObjectFromDatabase; the image is shown only when the
                            // insert returns non-null.
                            var inserted = ImageDownloadHelper.InsertObjectIntoDatabase(item.ImageUrl, data, cachedTimeInHours);

                            if (inserted != null)
                            {
                                byte[] bitmapData = JsonConvert.DeserializeObject<byte[]>(item.BillPaymentImageBarcode);
                                var bitmapImage = BitmapFactory.DecodeByteArray(bitmapData, 0, bitmapData.Length);
                                // Same stale-row check as in OnBindViewHolder, repeated because
                                // the download may finish after the holder is reused.
                                if (viewHolder.AdapterPosition == position)
                                {
                                    viewHolder.BillPaymentImage.SetImageBitmap(bitmapImage);
                                }
                            }
                        }
                    });
                }
                catch (Exception e)
                {
                    e.ToString();
                }

            }

            /// <summary>
            /// Returns null on cancellation or any download error, after writing it to the console;
            /// the ImageCompressor call sits outside the try, so its errors go to the caller.
            /// </summary>
            private async Task<byte[]> GetImageData(BillPaymentItem item)
            {
                WebClient wc = new WebClient();
                Uri uri = new Uri(item.ImageUrl);
                byte[] data = null;
                // Sets TLS 1.2 for the whole process before each request.
                ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                try
                {
                    data = await wc.DownloadDataTaskAsync(uri);
                }
                catch (TaskCanceledException)
                {
                    Console.WriteLine("Task Canceled!");
                    return null;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                    return null;
                }

                return ImageCompressor(data);
            }

            /// <summary>
            /// Scales to exactly 300 by 300 without filtering and ignores aspect ratio, so a 600 by
            /// 400 image halves in width but shrinks only to three quarters in height; the result
            /// is WebP at quality 100.
            /// </summary>
            public byte[] ImageCompressor(byte[] bitmapBytes)
            {
                var bMap = Bitmap.CreateScaledBitmap(BitmapFactory.DecodeByteArray(bitmapBytes, 0, bitmapBytes.Length), 300, 300, false);
                var bitmapData = new System.IO.MemoryStream();
                bMap.Compress(Bitmap.CompressFormat.Webp, 100, bitmapData);
                return bitmapData.ToArray();
            }
        }

        public class BillPaymentRecyclerViewHolder : RecyclerView.ViewHolder
        {
            public ImageView BillPaymentImage { get; set; }
            public RenrorenTextView BillPaymentTitle { get; set; }
            public RenrorenTextView BillPaymentDiscription { get; set; }

            public BillPaymentRecyclerViewHolder(View itemview, Action<int> listener) : base(itemview)
            {
                BillPaymentImage = itemview.FindViewById<ImageView>(Resource.Id.billPaymentImage);
                BillPaymentTitle = itemview.FindViewById<RenrorenTextView>(Resource.Id.billPaymentTitle);
                BillPaymentDiscription = itemview.FindViewById<RenrorenTextView>(Resource.Id.billPaymentDiscription);
                // LayoutPosition is read when tapped, not at construction, so a recycled holder
                // reports the row it shows now.
                itemview.Click += (sender, e) => listener(base.LayoutPosition);
            }
        }
    }
}
