/*
 * Shows a screen of app-only deals that a user can load onto a club card, drawn from
 * AppOnlyDealsViewModel. The activity asks the view model for promotion data on every resume, then
 * waits for a RefreshAppOnlyDealsView message before it reveals the content, fills the texts,
 * builds the list and shows any pending load-deal result as a toast. The adapter puts a header row
 * and a footer row around the deal rows and reads the view model directly for every row. Each deal
 * image is first looked up in the ImageDownloadHelper cache; a cache miss shows a placeholder,
 * downloads the image, shrinks it, caches it and then puts it into the row.
 */
using System;
using Android.App;
using Android.Views;
using Android.Widget;
using Android.OS;
using System.IO;
using System.Threading.Tasks;
using Android.Graphics;
using System.Security.Cryptography;
using WebClient = System.Net.WebClient;
using Android.Support.V7.Widget;
using Renroren.Models.AppOnlyDeals;
using Java.Text;
using Android.Support.V7.App;
using Android.Content;
using Renroren.ViewModels;
using Java.Security;
using Android.Util;
using MvvmCross;
using Renroren.Droid.Controls;
using Android.Support.V4.App;
using Android.Views.Animations;
using Android.Text;
using Android.Text.Style;
using Plugin.Settings;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Commands;
using Renroren.Helpers;
using Java.Lang;
using Android.Support.V4.Widget;
using Android.Support.V4.View;
using System.Net;
using Android.Graphics.Drawables;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Binding.BindingContext;
using Newtonsoft.Json;

namespace Renroren.Droid.Views
{
    [Activity(Theme = "@style/AppTheme.Forms", ResizeableActivity = true, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustPan)]
    public class AppOnlyDealsView : BaseActivity<AppOnlyDealsViewModel>
    {
        IMvxMessenger _messenger;
        /// <summary>
        /// Kept so that OnDestroy can unsubscribe the same subscription that OnCreate made.
        /// </summary>
        MvxSubscriptionToken _token;
        SimpleDividerItemDecoration _itemDecoration;
        AppOnlyDealsListViewAdapter appOnlyDealsListAdapter;
        /// <summary>
        /// These stay null until SetupView runs on the first refresh message, so nothing may use
        /// them before then.
        /// </summary>
        RecyclerView unregisteredDealsListView, registeredDealsListView;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Window features must be requested before SetContentView, so this call cannot move
            // below it.
            RequestWindowFeature(WindowFeatures.NoTitle);

            SetContentView(Resource.Layout.AppOnlyDealsView);



            var bindingSet = this.CreateBindingSet<AppOnlyDealsView, AppOnlyDealsViewModel>();
            // The HUD is shown while the view model reports IsBusy, for example while
            // GetPromotionData runs after OnResume.
            bindingSet.Bind(BindableHud).For(b => b.Visible).To(vm => vm.IsBusy);
            bindingSet.Apply();


            _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();

            // Refreshes are handled on the main thread, which lets OnRefreshView change views
            // directly.
            _token = _messenger.SubscribeOnMainThread<RefreshAppOnlyDealsView>(OnRefreshView);

            // The content stays hidden until the first refresh message, so no empty texts or lists
            // are seen while data loads.
            FindViewById<LinearLayout>(Resource.Id.offersParentView).Visibility = ViewStates.Gone;


        }

        void OnRefreshView(RefreshAppOnlyDealsView message)
        {

            FindViewById<LinearLayout>(Resource.Id.offersParentView).Visibility = ViewStates.Visible;


            // Must run before the visibility check below, which reads unregisteredDealsListView.
            SetupView();

            //TV_title
            FindViewById<RenrorenTextView>(Resource.Id.TV_title).Text = ViewModel.PromotionsIntroMessage;


            //TV_des
            FindViewById<RenrorenTextView>(Resource.Id.TV_des).Text = ViewModel.PromotionDescriptionMessage;


            //banner image
            var I_App_offers_banner = FindViewById<ImageView>(Resource.Id.I_App_offers_banner);

            



            //load the layout
            if (unregisteredDealsListView.Visibility != ViewStates.Gone)
            {
                // After this call the list is Visible, so every later refresh also gets a new
                // adapter and a further divider decoration.
                LoadAppOnlyDealsListView();    
            }

            // The status string is set elsewhere after a load-deal attempt; any value other than
            // "ERROR" or "SUCCESS" shows no toast.
            if (ViewModel.IsDealLoadedToUserClubCard == "ERROR")
            {
                ShowErrorMessage();
            }
            else if (ViewModel.IsDealLoadedToUserClubCard == "SUCCESS")
            {
                ShowSuccessMessage();
            }
            // Clearing the status stops the same toast from showing again on the next refresh.
            ViewModel.IsDealLoadedToUserClubCard = "";
        }

        void ShowErrorMessage()
        {
            // Reuses the login failure layout and changes only its icon and its text.
            View toastView = this.LayoutInflater.Inflate(Resource.Layout.LoginFailureMessageView, null);

            ImageView iv = (ImageView)toastView.FindViewById(Resource.Id.errorImageView);
            RenrorenTextView tv = (RenrorenTextView)toastView.FindViewById(Resource.Id.failureMessageTextView);
            iv.SetImageResource(Resource.Drawable.ErrorCrossBlueBG);
            tv.SetText(Resource.String.LOAD_DEAL_ERROR_MESSAGE);


            //generate and set up the Toast
            Toast toast = new Toast(this);
            toast.Duration = ToastLength.Short;
            toast.View = toastView;

            // Places the toast at the top of the screen, stretched to the full width, with an x
            // offset of 10.
            toast.SetGravity(GravityFlags.Top | GravityFlags.FillHorizontal, 10, 0);

            toast.Show();
        }

        void ShowSuccessMessage()
        {
            View toastView = this.LayoutInflater.Inflate(Resource.Layout.LoginFailureMessageView, null);

            ImageView iv = (ImageView)toastView.FindViewById(Resource.Id.errorImageView);
            RenrorenTextView tv = (RenrorenTextView)toastView.FindViewById(Resource.Id.failureMessageTextView);
            iv.SetImageResource(Resource.Drawable.icon_success);
            tv.SetText(Resource.String.LOAD_DEAL_SUCCESS_MESSAGE);


            //generate and set up the Toast
            Toast toast = new Toast(this);
            toast.Duration = ToastLength.Short;
            toast.View = toastView;

            toast.SetGravity(GravityFlags.Top | GravityFlags.FillHorizontal, 10, 0);

            toast.Show();
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Runs on every resume, so coming back to the screen fetches the data again and,
            // through the refresh message, rebuilds the list.
            ViewModel.GetPromotionData();
        }

        void SetupView()
        {
            unregisteredDealsListView = FindViewById<RecyclerView>(Resource.Id.unregistredDealsListView);
            registeredDealsListView = FindViewById<RecyclerView>(Resource.Id.registredDealsListView);
        }

        void LoadAppOnlyDealsListView()
        {
            registeredDealsListView.Visibility = ViewStates.Gone;
            unregisteredDealsListView.Visibility = ViewStates.Visible;

            // Each call adds another decoration to the same RecyclerView.
            _itemDecoration = new SimpleDividerItemDecoration(this);

            unregisteredDealsListView.AddItemDecoration(_itemDecoration);
  
            appOnlyDealsListAdapter = new AppOnlyDealsListViewAdapter(this, ViewModel);
            unregisteredDealsListView.SetAdapter(appOnlyDealsListAdapter);

            // A vertical LinearLayoutManager shows the rows as a single column.
            unregisteredDealsListView.SetLayoutManager(new LinearLayoutManager(this));
        }

        protected void ReloadRecyclerView()
        {
            // Callable from any thread, but only once LoadAppOnlyDealsListView has created the
            // adapter; before that the field is still null.
            RunOnUiThread(() => {
                appOnlyDealsListAdapter.NotifyDataSetChanged();
            });
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Without this the messenger would keep calling OnRefreshView on an activity that has
            // been destroyed.
            _messenger.Unsubscribe<RefreshAppOnlyDealsView>(_token);
        }
    }

    /// <summary>
    /// Lays out rows as: position 0 shows the valid-until header, positions 1 to N show the N
    /// unregistered deals at index position − 1, and position N + 1 shows the new-deals-coming
    /// footer.
    /// </summary>
    public class AppOnlyDealsListViewAdapter : RecyclerView.Adapter
    {
        readonly Context _context;
        readonly AppOnlyDealsViewModel _viewModel;

        public AppOnlyDealsListViewAdapter(Context context, AppOnlyDealsViewModel AppOnlyDealsViewModel)
        {
            _context = context;
            _viewModel = AppOnlyDealsViewModel;
        }

        public override int ItemCount
        {
            // A null RegisteredDealsList gives an empty list, even when unregistered deals exist.
            get { if (_viewModel.RegisteredDealsList != null)
                {
                    // For example, 3 unregistered deals give 5 rows: the header, the three deals
                    // and the footer. No deals gives 0 rows, so the header and footer are not
                    // shown alone.
                    return _viewModel.UnregisteredDealsList.Count > 0?_viewModel.UnregisteredDealsList.Count + 2  : 0;
                }

                return 0;
            }
        }

        /// <summary>
        /// The method is async void, so it returns to RecyclerView at its first await while the
        /// holder can still be recycled. The checks after each await guard against that.
        /// </summary>
        public override async void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The header and footer rows reuse the deal row layout: everything except the date
            // text is hidden, and the row gets a grey background.
            if(position == 0)
            {
                Android.Graphics.Typeface fontBold = Android.Graphics.Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");
                var contentView = holder as AppOnlyDealsViewHolder;
                contentView.RowBackgroundView.Visibility = Android.Views.ViewStates.Visible;
                contentView.PromotionDate.Visibility = Android.Views.ViewStates.Visible;
                contentView.PromotionDate.Text = _viewModel.PromotionsValidUntil;
                contentView.PromotionDate.SetTypeface(fontBold, TypefaceStyle.Bold);
                contentView.PromotionName.Visibility = Android.Views.ViewStates.Gone;
                contentView.PromotionDetails.Visibility = Android.Views.ViewStates.Gone;
                contentView.PromotionImage.Visibility = Android.Views.ViewStates.Gone;
                contentView.PromotionOfferImage.Visibility = Android.Views.ViewStates.Gone;
                contentView.LoadDealsToClubCardButton.Visibility = Android.Views.ViewStates.Gone;
                contentView.LoadedDealsLayout.Visibility = Android.Views.ViewStates.Gone;
                contentView.ViewProducts.Visibility = Android.Views.ViewStates.Gone;
                contentView.ViewProductsImage.Visibility = Android.Views.ViewStates.Gone;
                contentView.RowBackgroundView.SetBackgroundColor(Android.Graphics.Color.ParseColor("#EFF2F5"));
            }
            else if(position == _viewModel.UnregisteredDealsList.Count+1)
            {
                // Footer at position N + 1. For example, with 3 deals it is position 4.
                Android.Graphics.Typeface fontBold = Android.Graphics.Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");
                var contentView = holder as AppOnlyDealsViewHolder;
                contentView.RowBackgroundView.Visibility = Android.Views.ViewStates.Visible;
                contentView.PromotionDate.Visibility = Android.Views.ViewStates.Visible;
                contentView.PromotionDate.Text = _viewModel.NewDealsComing;
                contentView.PromotionDate.SetTypeface(fontBold, TypefaceStyle.Bold);
                contentView.PromotionName.Visibility = Android.Views.ViewStates.Gone;
                contentView.PromotionDetails.Visibility = Android.Views.ViewStates.Gone;
                contentView.PromotionImage.Visibility = Android.Views.ViewStates.Gone;
                contentView.PromotionOfferImage.Visibility = Android.Views.ViewStates.Gone;
                contentView.LoadDealsToClubCardButton.Visibility = Android.Views.ViewStates.Gone;
                contentView.LoadedDealsLayout.Visibility = Android.Views.ViewStates.Gone;
                contentView.ViewProducts.Visibility = Android.Views.ViewStates.Gone;
                contentView.ViewProductsImage.Visibility = Android.Views.ViewStates.Gone;
                contentView.RowBackgroundView.SetBackgroundColor(Android.Graphics.Color.ParseColor("#EFF2F5"));
            }
            else
            {
                // Every bind sets each view's visibility and colours again, because a recycled
                // holder may still show the state of a header, footer or other deal row.
                var contentView = holder as AppOnlyDealsViewHolder;
                contentView.RowBackgroundView.Visibility = Android.Views.ViewStates.Visible;
                Android.Graphics.Typeface fontBold = Android.Graphics.Typeface.CreateFromAsset(Android.App.Application.Context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");
                contentView.PromotionDate.Visibility = Android.Views.ViewStates.Gone;
                contentView.PromotionOfferImage.Visibility = Android.Views.ViewStates.Visible;
                contentView.PromotionDetails.Visibility = Android.Views.ViewStates.Visible;
                contentView.ViewProducts.Visibility = Android.Views.ViewStates.Visible;
                contentView.PromotionName.Visibility = Android.Views.ViewStates.Visible;

                // Maps the adapter position to a list index. For example, position 1 is deal 0.
                var newPosition = position - 1;

                // A deal that is already registered shows the loaded indicator in place of the
                // load button.
                if (_viewModel.UnregisteredDealsList[newPosition].IsPromotionRegistered)
                {
                    contentView.LoadDealsToClubCardButton.Visibility = Android.Views.ViewStates.Gone;
                    contentView.LoadedDealsLayout.Visibility = Android.Views.ViewStates.Visible;
                }
                else
                {
                    contentView.LoadDealsToClubCardButton.Visibility = Android.Views.ViewStates.Visible;
                    contentView.LoadedDealsLayout.Visibility = Android.Views.ViewStates.Gone;
                }
                contentView.RowBackgroundView.SetBackgroundColor(Android.Graphics.Color.ParseColor("#FFFFFF"));
               
                // Threshold deals are text-only: they are shown in red and blue, have no product
                // image and no View Products link, and OnClick ignores them.
                if (_viewModel.UnregisteredDealsList[newPosition].IsOrderThreshold)
                {
                    contentView.PromotionName.SetTextColor(Android.Graphics.Color.ParseColor("#E3193A"));

                    contentView.PromotionDetails.SetTextColor(Android.Graphics.Color.ParseColor("#005BAA"));

                    contentView.ViewProducts.Visibility = Android.Views.ViewStates.Gone;
                    contentView.ViewProductsImage.Visibility = Android.Views.ViewStates.Gone;

                    contentView.PromotionName.Text = _viewModel.UnregisteredDealsList[newPosition].PromotionName;
                    // The "IN-STORE OR ONLINE" suffix is added to the description only for
                    // threshold deals.
                    contentView.PromotionDetails.Text = _viewModel.UnregisteredDealsList[newPosition].PromotionDescription + "\nIN-STORE OR ONLINE";
                    contentView.PromotionImage.Visibility = Android.Views.ViewStates.Gone;

                    contentView.PromotionName.SetTypeface(fontBold, TypefaceStyle.Bold);
                    contentView.PromotionDetails.SetTypeface(fontBold, TypefaceStyle.Bold);
                    contentView.ViewProducts.SetTypeface(fontBold, TypefaceStyle.Bold);

                    contentView.PromotionName.Text = contentView.PromotionName.Text;
                    contentView.PromotionDetails.Text = contentView.PromotionDetails.Text;
                }
                else
                {
                    contentView.ViewProducts.Visibility = Android.Views.ViewStates.Visible;
                    contentView.ViewProductsImage.Visibility = Android.Views.ViewStates.Visible;

                    contentView.PromotionName.SetTextColor(Android.Graphics.Color.ParseColor("#333333"));

                    contentView.PromotionDetails.SetTextColor(Android.Graphics.Color.ParseColor("#333333"));
                    contentView.ViewProducts.SetTextColor(Android.Graphics.Color.ParseColor("#0c71aa"));




                    contentView.PromotionName.Text = _viewModel.UnregisteredDealsList[newPosition].PromotionName;
                    contentView.PromotionDetails.Text = _viewModel.UnregisteredDealsList[newPosition].PromotionDescription;
                    contentView.PromotionImage.Visibility = Android.Views.ViewStates.Visible;
                    contentView.PromotionName.SetTypeface(fontBold, TypefaceStyle.Bold);
                    contentView.ViewProducts.SetTypeface(fontBold, TypefaceStyle.Bold);

                    contentView.PromotionName.Text = contentView.PromotionName.Text;
                    contentView.PromotionDetails.Text = contentView.PromotionDetails.Text;


                    // Deals without an image URL get a placeholder and do not go to the cache or
                    // the network.
                    if (!string.IsNullOrEmpty(_viewModel.UnregisteredDealsList[newPosition].PromotionImageUrl))
                    {
                        var PromotionImageByteArray = await ImageDownloadHelper.GetObjectFromDatabase(_viewModel.UnregisteredDealsList[newPosition].PromotionImageUrl);

                        // While the cache lookup ran, the holder may have been rebound to another
                        // row. Stopping here keeps the old deal's image out of the new row and
                        // skips the rest of this bind.
                        if (holder.AdapterPosition != position)
                        {
                            return;
                        }

                        // A cache miss returns null. The placeholder is shown at once, and the
                        // download replaces it later.
                        if (PromotionImageByteArray != null)
                        {
                            Bitmap bitmap = BitmapFactory.DecodeByteArray(PromotionImageByteArray, 0, PromotionImageByteArray.Length);

                            contentView.PromotionImage.SetImageBitmap(bitmap);
                        }
                        else
                        {
                            contentView.PromotionImage.SetImageResource(Resource.Drawable.placeholder_product_img);

                            BeginDownloadingPromotionImageAsync(_viewModel.UnregisteredDealsList[newPosition], contentView);
                        }
                    }
                    else
                    {
                        contentView.PromotionImage.SetImageResource(Resource.Drawable.placeholder_product_img);
                    }

                }

                // The sticker applies to every deal row, threshold deals included, and follows the
                // same cache, placeholder and download steps as the product image.
                if (!string.IsNullOrEmpty(_viewModel.UnregisteredDealsList[newPosition].PromotionStickerURL))
                {
                    var PromotionStickerImageByteArray = await ImageDownloadHelper.GetObjectFromDatabase(_viewModel.UnregisteredDealsList[newPosition].PromotionStickerURL);

                    if (holder.AdapterPosition != position)
                    {
                        return;
                    }

                    if (PromotionStickerImageByteArray != null)
                    {
                        Bitmap bitmap = BitmapFactory.DecodeByteArray(PromotionStickerImageByteArray, 0, PromotionStickerImageByteArray.Length);

                        contentView.PromotionOfferImage.SetImageBitmap(bitmap);
                    }
                    else
                    {
                        // A sticker that is still loading uses the large placeholder, while a deal
                        // with no sticker URL uses the normal one.
                        contentView.PromotionOfferImage.SetImageResource(Resource.Drawable.placeholder_product_img_large);

                        BeginDownloadingPromotionStickerImageAsync(_viewModel.UnregisteredDealsList[newPosition], contentView);
                    }
                }
                else
                {
                    contentView.PromotionOfferImage.SetImageResource(Resource.Drawable.placeholder_product_img);
                }

                // Holders are reused, so the handler from the previous bind must be detached.
                // Otherwise one tap would load several deals.
                if (contentView.LoadDealClickHandler != null)
                {
                    contentView.LoadDealsToClubCardButton.Click -= contentView.LoadDealClickHandler;
                }
                // The lambda captures newPosition, so the tap selects the deal bound here and then
                // runs the load command.
                contentView.LoadDealClickHandler = (sender, args) =>
                {
                    _viewModel.SelectedDealObject = _viewModel.UnregisteredDealsList[newPosition];
                    _viewModel.LoadDealToClubCardCommand.Execute();
                };
                contentView.LoadDealsToClubCardButton.Click += contentView.LoadDealClickHandler;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Every row uses the same layout, so viewType is ignored. OnClick receives the tapped
            // holder's position.
            return new AppOnlyDealsViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.AppOnlyDealsRowItem, parent, false), OnClick);
        }

        void OnClick(int obj)
        {
            // Only deal rows react to a tap. Position 0 and position N + 1, the header and footer,
            // are ignored.
            if (obj>0 && obj < _viewModel.UnregisteredDealsList.Count+1)
            {
                var newObj = obj - 1;
                if (!_viewModel.UnregisteredDealsList[newObj].IsOrderThreshold)
                {
                    var promotionId = _viewModel.UnregisteredDealsList[newObj].PromotionID;
                    // Passes the list index, not the adapter position. For example, a tap on
                    // position 2 opens the deal at index 1.
                    _viewModel.DealsDetailViewCommand.Execute(newObj);
                }   
            }
        }

        /// <summary>
        /// Runs in the background and does not check whether the holder has since been rebound to
        /// another row. Any exception, including one from the UI-thread callback setup, is
        /// swallowed by the catch below.
        /// </summary>
        private async void BeginDownloadingPromotionImageAsync(PromotionsListItem promotionsListObject, RecyclerView.ViewHolder holder)
        {
            try
            {
                byte[] data = null;

                int cachedTimeInHours = 1;

                // Returns the image already shrunk by ImageCompressor, or null if the download
                // failed.
                byte[] fetchedData = await GetImageData(promotionsListObject.PromotionImageUrl);
                data = fetchedData;
                if (data != null)
                {
                    // Json.NET writes a byte array as a base64 string, so the image bytes are
                    // stored on the list item as text.
                    promotionsListObject.PromotionImageBarcode = JsonConvert.SerializeObject(data);
                }

                ((Activity)_context).RunOnUiThread(() => {

                    var contentView = holder as AppOnlyDealsViewHolder;

                    if (promotionsListObject.PromotionImageBarcode != null)
                    {
                        // Caches the shrunk bytes under the image URL with a lifetime of 1 hour.
                        // The image is put into the row only when the insert returns a non-null
                        // status.
                        var insertStatus = ImageDownloadHelper.InsertObjectIntoDatabase(promotionsListObject.PromotionImageUrl, data, cachedTimeInHours);
                        if (insertStatus != null)
                        {
                            // Decodes the base64 JSON stored on the item back into the same bytes
                            // as data.
                            byte[] PromotionImage = JsonConvert.DeserializeObject<byte[]>(promotionsListObject.PromotionImageBarcode);
                            Bitmap bitmap = BitmapFactory.DecodeByteArray(PromotionImage, 0, PromotionImage.Length);
                            contentView.PromotionImage.SetImageBitmap(bitmap);
                        }
                    }
                });
            }
            catch (System.Exception ex)
            {
                // The exception is discarded, so a failed download leaves the placeholder in
                // place.
                ex.ToString();
            }
        }

        /// <summary>
        /// Does the same as BeginDownloadingPromotionImageAsync, but for the sticker URL, the
        /// sticker JSON field and PromotionOfferImage.
        /// </summary>
        private async void BeginDownloadingPromotionStickerImageAsync(PromotionsListItem promotionsListObject, RecyclerView.ViewHolder holder)
        {
            try
            {
                byte[] data = null;

                int cachedTimeInHours = 1;


                byte[] fetchedData = await GetImageData(promotionsListObject.PromotionStickerURL);
                data = fetchedData;
                if (data != null)
                {
                    promotionsListObject.PromotionStickerImageBarcode = JsonConvert.SerializeObject(data);
                }

                ((Activity)_context).RunOnUiThread(() => {

                    var contentView = holder as AppOnlyDealsViewHolder;

                    if (promotionsListObject.PromotionStickerImageBarcode != null)
                    {
                        

                        var insertStatus = ImageDownloadHelper.InsertObjectIntoDatabase(promotionsListObject.PromotionStickerURL, data, cachedTimeInHours);
                        if (insertStatus != null)
                        {
                            byte[] PromotionStickerImage = JsonConvert.DeserializeObject<byte[]>(promotionsListObject.PromotionStickerImageBarcode);
                            Bitmap bitmap = BitmapFactory.DecodeByteArray(PromotionStickerImage, 0, PromotionStickerImage.Length);
                            contentView.PromotionOfferImage.SetImageBitmap(bitmap);
                        }
                    }
                });
            }
            catch (System.Exception ex)
            {
                ex.ToString();
            }
        }

        /// <summary>
        /// Returns null when the download fails or is cancelled.
        /// </summary>
        private async Task<byte[]> GetImageData(string imageUrl)
        {
            WebClient webClient = new WebClient();
            // The Uri constructor is outside the try, so a malformed URL throws to the caller
            // instead of returning null.
            var newUri = new System.Uri(imageUrl);
            byte[] result = null;

            try
            {
                result = await webClient.DownloadDataTaskAsync(newUri);
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                return null;
            }
            catch (System.Exception)
            {
                return null;
            }

            // A successful download is always re-encoded before it is returned or cached.
            return ImageCompressor(result);
        }

        /// <summary>
        /// Re-encodes any image as a 150 by 150 WebP at quality 100. The aspect ratio is not kept
        /// and no filtering is used, so, for example, a 600 by 300 image is squeezed to a square.
        /// </summary>
        public byte[] ImageCompressor(byte[] bitmapBytes)
        {
            // DecodeByteArray returns null for bytes that are not an image, so the scaling call
            // then throws, and that exception reaches the caller's catch.
            Bitmap bitmap = BitmapFactory.DecodeByteArray(bitmapBytes, 0, bitmapBytes.Length);
            Bitmap bitmapImage = Bitmap.CreateScaledBitmap(bitmap, 150, 150, false);
            MemoryStream stream = new MemoryStream();
            bitmapImage.Compress(Bitmap.CompressFormat.Webp, 100, stream);
            return stream.ToArray();
        }
    }

    /// <summary>
    /// Holds the views of one deal row, so that binding does not look them up again on each scroll.
    /// </summary>
    public class AppOnlyDealsViewHolder : RecyclerView.ViewHolder
    {
        public RelativeLayout RowBackgroundView { get; set; }
        public ImageView PromotionOfferImage { get; set; }
        public ImageView PromotionImage { get; set; }
        public ImageView ViewProductsImage { get; set; }
        public RenrorenTextView ViewProducts { get; set; }
        public RenrorenTextView PromotionName { get; set; }
        public RenrorenTextView PromotionDetails { get; set; }
        public Button LoadDealsToClubCardButton { get; set; }
        public RelativeLayout LoadedDealsLayout { get; set; }
        public RenrorenTextView PromotionDate { get; set; }
        /// <summary>
        /// Stores the currently attached load-button handler so that the next bind can remove it.
        /// </summary>
        public EventHandler LoadDealClickHandler { get; set; }
        public AppOnlyDealsViewHolder(View itemview,System.Action<int> listener)
        : base(itemview)
        {
            RowBackgroundView = itemview.FindViewById<RelativeLayout>(Resource.Id.offersParentView);
            PromotionOfferImage = itemview.FindViewById<ImageView>(Resource.Id.I_App_offers_promo_banner);
            PromotionImage = itemview.FindViewById<ImageView>(Resource.Id.IV_appOfferImage);
            PromotionName = itemview.FindViewById<RenrorenTextView>(Resource.Id.TV_appOffer);
            ViewProducts = itemview.FindViewById<RenrorenTextView>(Resource.Id.TV_view_products);
            PromotionDetails = itemview.FindViewById<RenrorenTextView>(Resource.Id.TV_appOffer_text);
            LoadDealsToClubCardButton = itemview.FindViewById<Button>(Resource.Id.B_load_deal);
            ViewProductsImage = itemview.FindViewById<ImageView>(Resource.Id.I_View_products);
            LoadedDealsLayout = itemview.FindViewById<RelativeLayout>(Resource.Id.R_load_deal);
            PromotionDate = itemview.FindViewById<RenrorenTextView>(Resource.Id.TV_date);

            // Reads the position when the tap happens, not when the holder is built, so a recycled
            // holder reports the row it shows now.
            itemview.Click += (sender, e) => listener(base.Position);
        }
    }

}
