/*
 * Shows the detail screen for one app-only deal: a header image, a button that loads the deal onto
 * the user's club card, and a two-column grid of the deal's products. OnCreate binds a progress
 * overlay to the view model's busy flag, hides the content, and subscribes to
 * RefreshAppOnlyDealsDetailView. Each refresh message fills the screen from the view model, builds
 * a new adapter and may show a success or error toast. The adapter puts two products in each row
 * and reads each product image from ImageDownloadHelper's store. On a miss it downloads the image,
 * shrinks it to 150x150 WebP, stores it with a one-hour cache time and then shows it.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Renroren;
using Renroren.Droid.Controls;
using Renroren.ViewModels;
using Renroren.Models.AppOnlyDeals;
using Android.Support.V4.View;
using Fragment = Android.Support.V4.App.Fragment;
using MvvmCross.ViewModels;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Plugin.Messenger;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using System.IO;
using Android.Graphics;
using System.Net;
using System.Threading.Tasks;
using Android.Util;
using Android.App;
using Xamarin.Essentials;
using Android.Text;
using Android.Text.Style;
using System;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget.Helper;
using Android.Runtime;
using Android.Net.Wifi;
using Android.Provider;
using Android.Graphics.Drawables;
using Android.Graphics;
using MvvmCross.Commands;
using MvvmCross.Plugin.ResxLocalization;
using Xamarin.Facebook.Share.Model;
using MvvmCross.Converters;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Android.Text.Format;
using Newtonsoft.Json;

namespace Renroren.Droid.Views
{
    /// <summary>
    /// Activity locked to portrait. Its content stays invisible until the first refresh message
    /// arrives, so the view model must publish that message once its promotion data is ready.
    /// </summary>
    [Activity(Theme = "@style/AppTheme.Forms", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustPan, ResizeableActivity = true)]
    public class AppOnlyDealsDetailView : MvxActivity<AppOnlyDealsDetailViewModel>
    {
        /// <summary>
        /// Not read or written anywhere in the code shown here.
        /// </summary>
        int errorMessageCode;

        /// <summary>
        /// Resolved in OnCreate and used again in OnDestroy to end the subscription made with
        /// _token.
        /// </summary>
        private IMvxMessenger _messenger;
        /// <summary>
        /// Holding the token in a field keeps the MvvmCross subscription referenced for the
        /// activity's lifetime; OnDestroy passes it back to Unsubscribe.
        /// </summary>
        private MvxSubscriptionToken _token;

        /// <summary>
        /// Kept between refreshes so the previous divider can be removed before a new one is added;
        /// otherwise each refresh would stack one more divider on the list.
        /// </summary>
        private SimpleDividerItemDecoration _itemDecoration;

        /// <summary>
        /// Replaced with a new adapter on every refresh, so it always reflects the item list at
        /// that moment.
        /// </summary>
        private AppOnlyDealsDetailsListViewAdapter appOnlyDealsDetailsListAdapter;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // The hud's Visible property is bound to IsBusy below, so it shows and hides itself as
            // the view model works.
            var hud = new BindableHud(this);

            // Android only accepts window features before content is set, so this call must stay
            // ahead of SetContentView.
            RequestWindowFeature(WindowFeatures.NoTitle);

            SetContentView(Resource.Layout.appOnlyDealDetailLayout);

            var set = this.CreateBindingSet<AppOnlyDealsDetailView, AppOnlyDealsDetailViewModel>();
            set.Bind(hud).For(b => b.Visible).To(vm => vm.IsBusy);
            // Bindings take effect only after Apply; without it the hud would ignore IsBusy.
            set.Apply();

            _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // SubscribeOnMainThread delivers OnRefreshView on the UI thread, which the view
            // changes in that handler need.
            _token = _messenger.SubscribeOnMainThread<RefreshAppOnlyDealsDetailView>(OnRefreshView);

            var linLayoutLoadingProgressBar = FindViewById<RelativeLayout>(Resource.Id.imagesLoadingProgressRelLayout);
            // The image-loading overlay starts hidden and is made visible again in
            // LoadPromoDetailsListView.
            linLayoutLoadingProgressBar.Visibility = ViewStates.Gone;

            SetupView();
        }

        /// <summary>
        /// Handles the refresh message: fills the views, reveals the scroll view hidden by
        /// SetupView, then reports the club-card result. Values of IsDealLoadedToUserClubCard other
        /// than "ERROR" or "SUCCESS", null included, show no toast.
        /// </summary>
        private void OnRefreshView(RefreshAppOnlyDealsDetailView message)
        {
            // Runs before the scroll view is made visible, so the content is populated before it
            // appears.
            LoadPromoDetailsListView();

            var scrvwLayout = FindViewById<ScrollView>(Resource.Id.scrvwPromotionLayout);
            scrvwLayout.Visibility = ViewStates.Visible;

            if (ViewModel.IsDealLoadedToUserClubCard == "ERROR")
            {
                ShowErrorMessage();

            }
            else if (ViewModel.IsDealLoadedToUserClubCard == "SUCCESS")
            {
                ShowSuccessMessage();
            }
        }
        protected override void OnResume()
        {
            base.OnResume();
        }
        /// <summary>
        /// Hides the deal content while data loads; Invisible keeps its layout space, unlike Gone.
        /// </summary>
        void SetupView()
        {
            ScrollView scrvwLayout = FindViewById<ScrollView>(Resource.Id.scrvwPromotionLayout);
            scrvwLayout.Visibility = ViewStates.Invisible;
        }
        /// <summary>
        /// Fills the header, button state, image and product grid from the view model. Does nothing
        /// when PromotionItemsList is null. Without internet access it asks the view model to show
        /// its not-connected warning and leaves the views unchanged.
        /// </summary>
        public void LoadPromoDetailsListView()
        {
            if (ViewModel.PromotionItemsList != null)
            {
                if (CheckNetworkConnectivity() == true)
                {
                    RelativeLayout linLayoutLoadingProgressBar = FindViewById<RelativeLayout>(Resource.Id.imagesLoadingProgressRelLayout);
                    RenrorenTextView PromotionNameTitle = FindViewById<RenrorenTextView>(Resource.Id.promotionNameTitleLbl);
                    RenrorenTextView PromotionNameDetail = FindViewById<RenrorenTextView>(Resource.Id.promotionNameDetailLbl);
                    Button loadDealToClubCard = FindViewById<Button>(Resource.Id.btnLoadDealToClubCard);

                    RelativeLayout addedToClubCardLayout = FindViewById<RelativeLayout>(Resource.Id.addedToClubCardLayout);

                    linLayoutLoadingProgressBar.Visibility = ViewStates.Visible;
                    // The typeface is loaded from the app's assets on every refresh and applied to
                    // both promotion labels.
                    Typeface typeFaceITCAvantHeavy = Typeface.CreateFromAsset(Application.Context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");

                    PromotionNameTitle.SetTypeface(typeFaceITCAvantHeavy, TypefaceStyle.Bold);
                    PromotionNameDetail.SetTypeface(typeFaceITCAvantHeavy, TypefaceStyle.Normal);

                    ImageView PromotionHeaderImage = FindViewById<ImageView>(Resource.Id.promotionImage);

                    // When the promotion is already loaded, the load button is hidden and the
                    // added-to-club-card panel is shown in its place; otherwise the reverse.
                    if (ViewModel.IsPromotionLoaded == true)
                    {
                        loadDealToClubCard.Visibility = ViewStates.Gone;
                        addedToClubCardLayout.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        loadDealToClubCard.Visibility = ViewStates.Visible;
                        addedToClubCardLayout.Visibility = ViewStates.Gone;
                    }

                    
                    // The header uses the image bytes the view model already holds, and no
                    // download happens here. A placeholder is shown when there is no URL or no
                    // bytes.
                    if (!String.IsNullOrEmpty(ViewModel.PromotionImageUrl))
                    {
                        if (ViewModel.PromotionCampaignImageData != null)
                        {
                            var arrBitMap = BitmapFactory.DecodeByteArray(ViewModel.PromotionCampaignImageData, 0, ViewModel.PromotionCampaignImageData.Length);
                            PromotionHeaderImage.SetImageBitmap(arrBitMap);
                        }
                        else
                        {
                            PromotionHeaderImage.SetImageResource(Resource.Drawable.placeholder_image_icon);
                        }
                    }
                    else
                    {
                        PromotionHeaderImage.SetImageResource(Resource.Drawable.placeholder_image_icon);
                    }

                    var listViewItemCounter = 0;
                    // One more than the item count, e.g. 6 for 5 items; passed to the adapter,
                    // which sizes itself from PromotionItemsList instead.
                    listViewItemCounter = (ViewModel.PromotionItemsList.Count + 1);

                    var gridView = FindViewById<Android.Support.V7.Widget.RecyclerView>(Resource.Id.productItemsRecycleView);

                    if (_itemDecoration != null)
                        gridView.RemoveItemDecoration(_itemDecoration);
                    _itemDecoration = new SimpleDividerItemDecoration(this);
                    // Index 0 puts the divider first in the RecyclerView's decoration order.
                    gridView.AddItemDecoration(_itemDecoration, 0);
                    appOnlyDealsDetailsListAdapter = new AppOnlyDealsDetailsListViewAdapter(this, ViewModel, listViewItemCounter);
                    gridView.SetAdapter(appOnlyDealsDetailsListAdapter);
                    // The RecyclerView renders nothing until it has a layout manager, so this must
                    // be set along with the adapter.
                    gridView.SetLayoutManager(new LinearLayoutManager(this));

                    PromotionNameTitle.Text = PromotionNameTitle.Text;
                    PromotionNameDetail.Text = PromotionNameDetail.Text;

                    // Removing before adding means repeated refreshes leave one handler attached,
                    // so one tap runs the command once.
                    loadDealToClubCard.Click -= OnLoadDealToClubCardClick;
                    loadDealToClubCard.Click += OnLoadDealToClubCardClick;
                }
                else
                {
                    ViewModel.ShowNotConnectedWarning();
                    return;
                }
            }
        }
        /// <summary>
        /// Forwards the tap to the view model command; the SUCCESS or ERROR result reaches this
        /// screen through a later refresh message.
        /// </summary>
        private void OnLoadDealToClubCardClick(object sender, EventArgs e)
        {
            ViewModel.LoadDealToClubCardCommand.Execute();
        }
        /// <summary>
        /// Only full internet access counts. Any other NetworkAccess value, such as local-only or
        /// constrained access, returns false.
        /// </summary>
        private Boolean CheckNetworkConnectivity()
        {
            var current = Connectivity.NetworkAccess;

            if (current == NetworkAccess.Internet)
            {
                // Connection to internet is available.
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Builds a custom toast view and shows it for a short time, spanning the width at the top
        /// of the screen, 10 pixels in from the x origin.
        /// </summary>
        void ShowSuccessMessage()
        {
            var layout = LayoutInflater.Inflate(Resource.Layout.customToastSuccessPopup, null);

            ImageView toastIcon = layout.FindViewById<ImageView>(Resource.Id.imgToastSuccessImage);
            RenrorenTextView toastMessage = layout.FindViewById<RenrorenTextView>(Resource.Id.toast_message);

            toastIcon.SetImageResource(Resource.Drawable.nattoasterror);
            toastMessage.SetText(Resource.String.deal_added_successfully);

            var toast = new Toast(this)
            {
                Duration = ToastLength.Short,
                View = layout
            };
            toast.SetGravity(GravityFlags.Top | GravityFlags.FillHorizontal, 10, 0);
            toast.Show();
        }
        /// <summary>
        /// Same layout and position as the success toast, but with the error icon and the
        /// try-again-later text.
        /// </summary>
        void ShowErrorMessage()
        {
            var layout = LayoutInflater.Inflate(Resource.Layout.customToastSuccessPopup, null);

            ImageView toastIcon = layout.FindViewById<ImageView>(Resource.Id.imgToastSuccessImage);
            RenrorenTextView toastMessage = layout.FindViewById<RenrorenTextView>(Resource.Id.toast_message);

            toastIcon.SetImageResource(Resource.Drawable.erroricon);
            toastMessage.SetText(Resource.String.please_try_again_later);

            var toast = new Toast(this)
            {
                Duration = ToastLength.Short,
                View = layout
            };
            toast.SetGravity(GravityFlags.Top | GravityFlags.FillHorizontal, 10, 0);
            toast.Show();
        }
        /// <summary>
        /// Ends the refresh subscription before teardown so no message is delivered to a destroyed
        /// activity.
        /// </summary>
        protected override void OnDestroy()
        {
            _messenger.Unsubscribe<RefreshAppOnlyDealsDetailView>(_token);
            base.OnDestroy();
        }
    }  
    /// <summary>
    /// Lays out the promotion's products two per row: row p shows items 2p and 2p+1. It reads the
    /// shared view model's list directly, so the list must not change while the adapter is
    /// attached.
    /// </summary>
    public class AppOnlyDealsDetailsListViewAdapter : Android.Support.V7.Widget.RecyclerView.Adapter
    {
        readonly AppOnlyDealsDetailViewModel _viewModel;
        readonly AppOnlyDealsDetailView _context;
        /// <summary>
        /// Stored from the constructor but not read by any member shown here.
        /// </summary>
        int listViewCount;

        public AppOnlyDealsDetailsListViewAdapter(AppOnlyDealsDetailView context, AppOnlyDealsDetailViewModel AppOnlyDealsDetailViewModel, int listCount)
        {
            _context = context;
            _viewModel = AppOnlyDealsDetailViewModel;
            listViewCount = listCount;
        }
        /// <summary>
        /// Rows needed for two items per row, rounded up. For 5 items, 5 / 2 gives 2 and the odd
        /// remainder adds 1, so there are 3 rows; 4 items give 2 rows; a null list gives 0.
        /// </summary>
        public override int ItemCount
        {
            get
            {
                if (_viewModel.PromotionItemsList != null)
                {
                    float rowCount = _viewModel.PromotionItemsList.Count / 2;
                    if (_viewModel.PromotionItemsList.Count % 2 != 0)
                    {
                        rowCount++;
                    }
                    return (int)rowCount;
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Formats a price such as "R 12.99". Removing every "R" and adding one at the front, then
        /// removing spaces, gives "R12.99". The part from the first '.' to the end is then drawn at
        /// 60% size: index 3 to 6 here, so ".99" looks smaller. A price with no '.' gets no span.
        /// The value must not be null.
        /// </summary>
        protected SpannableStringBuilder convertProductPriceToDecimal(string value)
        {
            value = value.Replace("R", "");
            var productPrice = "R" + value;
            productPrice = productPrice.Replace(" ", "");
            SpannableStringBuilder myProductPriceString =
                new SpannableStringBuilder(productPrice);
            int indexOfLastDecimalPoint = (int)productPrice.IndexOf('.');
            var relativeSizeSpan = new RelativeSizeSpan(0.60f);
            if (indexOfLastDecimalPoint >= 0)
            {
                myProductPriceString.SetSpan(relativeSizeSpan, indexOfLastDecimalPoint, productPrice.Length, SpanTypes.ExclusiveExclusive);
            }

            return myProductPriceString;
        }
        /// <summary>
        /// Async void, so the awaits below let RecyclerView go on while images load. Any exception
        /// here is not seen by the caller.
        /// </summary>
        public async override void OnBindViewHolder(Android.Support.V7.Widget.RecyclerView.ViewHolder holder, int position)
        {
            AppOnlyDealsDetailViewHolder itemView = holder as AppOnlyDealsDetailViewHolder;

            int newPosition = position;
            // Maps the row to its first item: row 2 starts at item 4.
            newPosition *= 2;
            if (newPosition % 2 == 0)
            {
                itemView.FirstGridView.Visibility = ViewStates.Visible;
                itemView.ProductNameFirstLabel.Text = _viewModel.PromotionItemsList[newPosition].ProductName;
                itemView.ProductDetailFirstLabel.Text = _viewModel.PromotionItemsList[newPosition].ProductDesc;
                itemView.ProductPriceFirstLabel.TextFormatted = (Java.Lang.ICharSequence)convertProductPriceToDecimal(_viewModel.PromotionItemsList[newPosition].ProductPrice);

                if (!String.IsNullOrEmpty(_viewModel.PromotionItemsList[newPosition].ProductImageUrl))
                {
                    if (!String.IsNullOrEmpty(_viewModel.PromotionItemsList[newPosition].ProductImageUrl))
                    {
                        byte[] imgValue = await Renroren.Helpers.ImageDownloadHelper.GetObjectFromDatabase(_viewModel.PromotionItemsList[newPosition].ProductImageUrl);
                        // The holder may have been recycled for another row during the await; if
                        // so the image is dropped so it cannot appear on the wrong row.
                        if (itemView.AdapterPosition != position)
                            return;
                        if (imgValue != null)
                        {
                            var arrBitMap = BitmapFactory.DecodeByteArray(imgValue, 0, imgValue.Length);
                            itemView.ProductImageFirstView.SetImageBitmap(arrBitMap);
                        }
                        else
                        {
                            itemView.ProductImageFirstView.SetImageResource(Resource.Drawable.placeholder_image_icon);
                            // On a cache miss the placeholder stays until the background download
                            // finishes and puts in the real image.
                            BeginDownloadingImageAsync(_viewModel.PromotionItemsList[newPosition], newPosition, itemView);
                        }
                    }
                    else
                    {
                        itemView.ProductImageFirstView.SetImageResource(Resource.Drawable.placeholder_image_icon);
                    }
                }

                // Index of the last item. When it equals newPosition this row holds one item and
                // the second slot is left alone; e.g. with 5 items, row 2 starts at item 4 and has
                // no partner. With 1 item the value is 0 and the second slot is skipped.
                int secondImageCount = _viewModel.PromotionItemsList.Count - 1;
                if (secondImageCount > 0)
                {
                    if (secondImageCount != newPosition)
                    {
                        itemView.SecondGridView.Visibility = ViewStates.Visible;
                        itemView.ProductNameSecondLabel.Text = _viewModel.PromotionItemsList[newPosition + 1].ProductName;
                        itemView.ProductDetailSecondLabel.Text = _viewModel.PromotionItemsList[newPosition + 1].ProductDesc;
                        itemView.ProductPriceSecondLabel.TextFormatted = (Java.Lang.ICharSequence)convertProductPriceToDecimal(_viewModel.PromotionItemsList[newPosition + 1].ProductPrice);
                        if (!String.IsNullOrEmpty(_viewModel.PromotionItemsList[newPosition + 1].ProductImageUrl))
                        {
                            byte[] imgValue = await Renroren.Helpers.ImageDownloadHelper.GetObjectFromDatabase(_viewModel.PromotionItemsList[newPosition + 1].ProductImageUrl);
                            // Same recycled-holder check as for the first slot, made after this
                            // await.
                            if (itemView.AdapterPosition != position)
                                return;
                            if (imgValue != null)
                            {
                                var arrBitMap = BitmapFactory.DecodeByteArray(imgValue, 0, imgValue.Length);
                                itemView.ProductImageSecondView.SetImageBitmap(arrBitMap);
                            }
                            else
                            {
                                itemView.ProductImageSecondView.SetImageResource(Resource.Drawable.placeholder_image_icon);
                                // Index newPosition + 1 is passed, matching the item whose image
                                // is missing.
                                BeginDownloadingSecondImage(_viewModel.PromotionItemsList[newPosition + 1], newPosition + 1, itemView);
                            }
                        }
                        else
                        {
                            itemView.ProductImageSecondView.SetImageResource(Resource.Drawable.placeholder_image_icon);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Downloads the first slot's image after a cache miss. The bytes are stored as JSON in
        /// ProductImageOneBarcode, saved through ImageDownloadHelper, and shown once the save
        /// returns a value. Any exception is caught and dropped, so a failed download leaves the
        /// placeholder showing.
        /// </summary>
        private async void BeginDownloadingImageAsync(PromotionProductItem promotionItemObj, int position, Android.Support.V7.Widget.RecyclerView.ViewHolder holder)
        {
            try
            {
                byte[] data = null;
                // Passed to the image store as the cache time for the saved bytes.
                int cachedTimeInHours = 1;

                // Returns null on a failed download; then nothing new is written to
                // ProductImageOneBarcode.
                data = await GetImageData(promotionItemObj);

                if (data != null)
                {
                    promotionItemObj.ProductImageOneBarcode = JsonConvert.SerializeObject(data);
                }

                // View updates must happen on the UI thread, so the store write and bitmap display
                // are posted there.
                _context.RunOnUiThread(() =>
                {
                    AppOnlyDealsDetailViewHolder itemView = holder as AppOnlyDealsDetailViewHolder;

                    if (promotionItemObj.ProductImageOneBarcode != null)
                    {
                        // The image is shown only when this store call returns non-null.
                        var imageData = Renroren.Helpers.ImageDownloadHelper.InsertObjectIntoDatabase(promotionItemObj.ProductImageUrl, data, cachedTimeInHours);

                        if (imageData != null)
                        {
                            // Decodes the JSON copy kept on the item instead of the local bytes;
                            // both hold the same data after a successful download.
                            var val = JsonConvert.DeserializeObject<byte[]>(promotionItemObj.ProductImageOneBarcode);
                            var arrBitMap = BitmapFactory.DecodeByteArray(val, 0, val.Length);
                            itemView.ProductImageFirstView.SetImageBitmap(arrBitMap);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }
        /// <summary>
        /// Same flow as BeginDownloadingImageAsync but fills the second slot's image view. It also
        /// writes to ProductImageOneBarcode on the item it is given.
        /// </summary>
        private async void BeginDownloadingSecondImage(PromotionProductItem promotionItemObj, int position, Android.Support.V7.Widget.RecyclerView.ViewHolder holder)
        {
            try
            {
                byte[] data = null;
                int cachedTimeInHours = 1;

                // Same download and shrink as for the first slot; null here means the download
                // failed.
                data = await GetImageData(promotionItemObj);

                if (data != null)
                {
                    promotionItemObj.ProductImageOneBarcode = JsonConvert.SerializeObject(data);
                }

                // Posted to the UI thread because the store write and the image view update below
                // touch the view.
                _context.RunOnUiThread(() =>
                {
                    AppOnlyDealsDetailViewHolder itemView = holder as AppOnlyDealsDetailViewHolder;

                    if (promotionItemObj.ProductImageOneBarcode != null)
                    {
                        // Saves the bytes under the product's image URL with the cache time above;
                        // the image is shown only if this returns non-null.
                        var imageData = Renroren.Helpers.ImageDownloadHelper.InsertObjectIntoDatabase(promotionItemObj.ProductImageUrl, data, cachedTimeInHours);

                        if (imageData != null)
                        {
                            var val = JsonConvert.DeserializeObject<byte[]>(promotionItemObj.ProductImageOneBarcode);
                            var arrBitMap = BitmapFactory.DecodeByteArray(val, 0, val.Length);
                            itemView.ProductImageSecondView.SetImageBitmap(arrBitMap);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
        }
        /// <summary>
        /// Downloads the image at the item's URL and returns it shrunk by ImageCompressor. A
        /// cancelled or failed download returns null instead of throwing. A malformed URL throws
        /// from the Uri constructor before the try, and the caller's catch handles it.
        /// </summary>
        private async Task<byte[]> GetImageData(PromotionProductItem promotionItemObj)
        {
            var webClient = new WebClient();
            var imageUrl = new Uri(promotionItemObj.ProductImageUrl);
            byte[] imageBytes = null;
            // Sets TLS 1.2 for the whole process's ServicePointManager connections, not just this
            // request.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            try
            {
                imageBytes = await webClient.DownloadDataTaskAsync(imageUrl);
            }
            catch (TaskCanceledException)
            {
                return null;
            }
            catch (Exception)
            {
                return null;
            }
            byte[] compressedDataImage = ImageCompressor(imageBytes);

            return compressedDataImage;
        }
        /// <summary>
        /// Decodes the bytes, scales them to exactly 150x150 without filtering (aspect ratio not
        /// kept), and encodes the result as WebP at quality 100. The input must be a format
        /// BitmapFactory can decode.
        /// </summary>
        public byte[] ImageCompressor(byte[] bitmapBytes)
        {
            Bitmap sourceBitMap = BitmapFactory.DecodeByteArray(bitmapBytes, 0, bitmapBytes.Length);
            Bitmap imageCompressed = Bitmap.CreateScaledBitmap(sourceBitMap, 150, 150, false);

            MemoryStream streamObj = new MemoryStream();
            imageCompressed.Compress(Bitmap.CompressFormat.Webp, 100, streamObj);

            return streamObj.ToArray();
        }
        /// <summary>
        /// Each row inflates the two-column layout; OnClick gets the row position from the holder
        /// but does nothing with it.
        /// </summary>
        public override Android.Support.V7.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new AppOnlyDealsDetailViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.appOnlyDealDetailGridViewLayout, parent, false), OnClick);
        }
        void OnClick(int obj) 
        {
        }
    }
    /// <summary>
    /// Holds one row's views: the left slot for the even-indexed item and the right slot for the
    /// odd-indexed one.
    /// </summary>
    public class AppOnlyDealsDetailViewHolder : Android.Support.V7.Widget.RecyclerView.ViewHolder
    {
        public RelativeLayout FirstGridView { get; set; }
        public ImageView ProductImageFirstView { get; set; }
        public RenrorenTextView ProductNameFirstLabel { get; set; }
        public RenrorenTextView ProductDetailFirstLabel { get; set; }
        public RenrorenTextView ProductPriceFirstLabel { get; set; }
        public RelativeLayout SecondGridView { get; set; }
        public ImageView ProductImageSecondView { get; set; }
        public RenrorenTextView ProductNameSecondLabel { get; set; }
        public RenrorenTextView ProductDetailSecondLabel { get; set; }
        public RenrorenTextView ProductPriceSecondLabel { get; set; }
        public AppOnlyDealsDetailViewHolder(View itemview, Action<int> listener) : base(itemview)
        {
            FirstGridView = itemview.FindViewById<RelativeLayout>(Resource.Id.leftGridView);
            ProductImageFirstView = itemview.FindViewById<ImageView>(Resource.Id.productImageLLeft);
            ProductNameFirstLabel = itemview.FindViewById<RenrorenTextView>(Resource.Id.productNameLeftLbl);
            ProductDetailFirstLabel = itemview.FindViewById<RenrorenTextView>(Resource.Id.productDetailLeftLbl);
            ProductPriceFirstLabel = itemview.FindViewById<RenrorenTextView>(Resource.Id.productPriceLeftLbl);

            SecondGridView = itemview.FindViewById<RelativeLayout>(Resource.Id.rightGridView);
            ProductImageSecondView= itemview.FindViewById<ImageView>(Resource.Id.productImageRight);
            ProductNameSecondLabel= itemview.FindViewById<RenrorenTextView>(Resource.Id.productNameRightLbl);
            ProductDetailSecondLabel= itemview.FindViewById<RenrorenTextView>(Resource.Id.productDetailRightLbl);
            ProductPriceSecondLabel= itemview.FindViewById<RenrorenTextView>(Resource.Id.productPriceRightLbl);

            // Reports the row's position to the listener passed in by the adapter each time the
            // row is tapped.
            itemview.Click += delegate
            {
                listener(base.Position);

            };
        }
    }
}
