/*
 * Activity that lists online shopping categories in a RecyclerView and opens a category's web page
 * when a row is tapped. The view model's IsDataLoaded flag is bound one way into the activity's
 * own property, whose setter rebuilds the list adapter whenever the value changes. The adapter
 * sets each row's name, then fills its image from a local database cache or, failing that,
 * downloads, shrinks and caches the image before showing it. Rows are recycled while those awaits
 * run, so an image result is applied only if the holder still shows the same position.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Renroren.ViewModels;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Android.Support.V7.Widget;
using Renroren.Droid.Controls;
using MvvmCross.Binding.BindingContext;
using MvvmCross;
using Renroren.Models.ShoppingLists;
using System.Collections.ObjectModel;
using static Android.Support.V7.Widget.RecyclerView;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Renroren.Helpers;
using System.Net;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace Renroren.Droid.Views
{
    [Activity(ResizeableActivity = true, ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/AppTheme.Forms", WindowSoftInputMode = SoftInput.StateAlwaysHidden)]
    public class ShopOnlineCategory : BaseActivity<ShopOnilneCategoryViewModel>
    {
        SimpleDividerItemDecoration _itemDecoration;
        ShoppingCategoryListViewAdapter shoppingCategoryListAdapter;

        private bool _isDataLoaded;
        /// <summary>
        /// Target of the one-way binding; the setter rebuilds the list only when the value actually
        /// changes, so a repeated true does not create another adapter.
        /// </summary>
        public bool IsDataLoaded
        {
            get
            {
                return _isDataLoaded;
            }
            set
            {
                if (_isDataLoaded != value)

                {
                    _isDataLoaded = value;
                    LoadListView();
                }
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.ShopOnlineCategoryView);
            // The HUD must exist before the binding set is built, since the bindings target this
            // instance.
            BindableHud = new BindableHud(this);
            var bindingSet = this.CreateBindingSet<ShopOnlineCategory, ShopOnilneCategoryViewModel>();

            bindingSet.Bind(BindableHud)
                       .For(x => x.Visible)
                       .To(vm => vm.IsBusy);
            bindingSet.Bind(BindableHud)
                      .For(x => x.Message)
                      .To(vm => vm.BusyMessage);

            bindingSet.Bind(this)
                       .For(x => x.IsDataLoaded)
                       .To(vm => vm.IsDataLoaded)
                       .Mode(MvvmCross.Binding.MvxBindingMode.OneWay);

            bindingSet.Apply();
            // Handles data that is already loaded when the activity starts, in addition to the
            // rebuild triggered through the IsDataLoaded setter.
            if (IsDataLoaded && ViewModel.CategoryDetailsList.Count > 0)
            {
                LoadListView();
            }
        }

        /// <summary>
        /// Each call creates a new adapter over the view model's CategoryDetailsList, subscribes to
        /// its clicks and adds a divider decoration.
        /// </summary>
        void LoadListView()
        {
            var recyclerView = FindViewById<RecyclerView>(Resource.Id.shoppingRecyclerCategoryListView);
            shoppingCategoryListAdapter = new ShoppingCategoryListViewAdapter(ViewModel.CategoryDetailsList, this);
            recyclerView.SetAdapter(shoppingCategoryListAdapter);
            recyclerView.SetLayoutManager(new LinearLayoutManager(this));
            shoppingCategoryListAdapter.ItemClick += ShoppingCategoryListViewAdapter_ItemClick;
            _itemDecoration = new SimpleDividerItemDecoration(this);
            recyclerView.AddItemDecoration(_itemDecoration);
        }

        /// <summary>
        /// e is the adapter position reported by the view holder and is used directly as an index
        /// into CategoryDetailsList.
        /// </summary>
        void ShoppingCategoryListViewAdapter_ItemClick(object sender, int e)
        {
            var shoppingItem = ViewModel.CategoryDetailsList[e];
            if (shoppingItem != null)
            {
                ViewModel.CategoryWebViewPageCommand.Execute(shoppingItem);
            }
        }
    }
    public class ShoppingCategoryListViewAdapter : RecyclerView.Adapter
    {
        public ObservableCollection<CategoryDetailsListItem> shoppingCategoryListItem;


        private readonly Context _context;

        public event EventHandler<int> ItemClick;


        public ShoppingCategoryListViewAdapter(ObservableCollection<CategoryDetailsListItem> shoppingCategoryList, Context context)
        {
            shoppingCategoryListItem = shoppingCategoryList;
            _context = context;
        }

        /// <summary>
        /// A null list yields zero rows instead of throwing.
        /// </summary>
        public override int ItemCount => shoppingCategoryListItem == null ? 0 : shoppingCategoryListItem.Count;

        public override async void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            ShoppingCategoryViewHolder vh = holder as ShoppingCategoryViewHolder;
            vh.CategoryName.Text = shoppingCategoryListItem[position].CategoryName;
            // Clears the picture left from an earlier binding of this recycled holder, so no stale
            // image shows while loading.
            vh.CategoryImage.SetImageDrawable(null);
            // The cache is keyed by CategoryName, so categories that share a name also share one
            // cached image.
            var bytes = await ImageDownloadHelper.GetObjectFromDatabase(shoppingCategoryListItem[position].CategoryName);//Get Image From DB (If Possible)
            // The holder may be rebound during the await: if it was bound to position 3 and then
            // reused for position 10, AdapterPosition is 10, not 3, and this stale result is
            // dropped.
            if (vh.AdapterPosition != position)
            {
                return;
            }
            if (bytes != null)
            {
                Bitmap bitmap = BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
                vh.CategoryImage.SetImageBitmap(bitmap);
                
            }
            else
            {
                BeginDownloadingImageAsync(shoppingCategoryListItem[position], position, vh);
            }
            
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ShopOnlineChildListItem, parent, false);
            return new ShoppingCategoryViewHolder(itemView, OnClick);
        }
        private void OnClick(int obj)
        {
            if (ItemClick != null)
            {
                ItemClick(this, obj);
            }
        }


        /// <summary>
        /// Downloads the image and stores it on the item as a JSON string, which Json.NET writes as
        /// base64. On the UI thread it caches the raw bytes for one hour, then decodes the stored
        /// string and shows it. Exceptions are caught and ignored, including an invalid URL
        /// rejected when GetImageData builds its Uri.
        /// </summary>
        async void BeginDownloadingImageAsync(CategoryDetailsListItem shoppingCategoryItem, int position, RecyclerView.ViewHolder holder)
        {
            byte[] data = null;
            int cachedTimeInHours = 1;
            try
            {
                byte[] responseData = await GetImageData(shoppingCategoryItem);
                data = responseData;
                if (data != null)
                {
                    shoppingCategoryItem.CategoryLogoImageBarcode = JsonConvert.SerializeObject(data);
                }
                ((Activity)_context).RunOnUiThread(() =>
                {
                    var vh = holder as ShoppingCategoryViewHolder;
                    // The image is shown only when the item carries serialized data and the cache
                    // insert returns non-null.
                    if (shoppingCategoryItem.CategoryLogoImageBarcode != null && ImageDownloadHelper.InsertObjectIntoDatabase(shoppingCategoryItem.CategoryName, data, cachedTimeInHours) != null)
                    {
                        var dataFromSerializedString = JsonConvert.DeserializeObject<byte[]>(shoppingCategoryItem.CategoryLogoImageBarcode);
                        Bitmap bmp = BitmapFactory.DecodeByteArray(dataFromSerializedString, 0, dataFromSerializedString.Length);
                        // Same recycling check as in OnBindViewHolder, since by the time the
                        // download finishes the holder may show another row.
                        if (vh.AdapterPosition == position)
                        {
                            vh.CategoryImage.SetImageBitmap(bmp);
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
        /// Scales to exactly 300x300 whatever the source shape, so a 600x400 image loses its 3:2
        /// proportion, then re-encodes it as WebP at quality 100.
        /// </summary>
        public byte[] ImageCompressor(byte[] bitmapBytes)
        {
            Bitmap bmp = Bitmap.CreateScaledBitmap(BitmapFactory.DecodeByteArray(bitmapBytes, 0, bitmapBytes.Length), 300, 300, false);//CompressToBitmap method is availble on API >19
            var stream = new System.IO.MemoryStream();
            bmp.Compress(Bitmap.CompressFormat.Webp, 100, stream);
            return stream.ToArray();
        }

        /// <summary>
        /// Returns null when the download fails or is cancelled, and the compressor is then not
        /// run.
        /// </summary>
        async Task<byte[]> GetImageData(CategoryDetailsListItem shoppingCategoryItem)
        {
            WebClient webClient = new WebClient();
            var uri = new Uri(shoppingCategoryItem.CategoryImageUrl);
            byte[] response = null;
            try
            {
                response = await webClient.DownloadDataTaskAsync(uri);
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
            return ImageCompressor(response);
        }
    }

    public class ShoppingCategoryViewHolder : RecyclerView.ViewHolder
    {
        public ImageView CategoryImage { get; set; }
        public RenrorenTextView CategoryName { get; set; }

        public ShoppingCategoryViewHolder(View itemview, Action<int> listener) : base(itemview)
        {
            CategoryImage = itemview.FindViewById<ImageView>(Resource.Id.categoryImage);
            CategoryName = itemview.FindViewById<RenrorenTextView>(Resource.Id.categoryTxtView);
            // Position is read when the row is clicked rather than when the holder is built, so
            // the reported index follows the holder as it is recycled.
            itemview.Click += (sender, e) => listener(base.Position);
        }
    }
}
