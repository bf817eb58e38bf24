/*
 * Shows a shopping list's products in a RecyclerView whose first rows are layout rows rather than
 * products. Row 0 is a header with the list name and modified date, and row 1 is a Select All /
 * Deselect All bar. Row 2 shows the promotional text if there is any, and otherwise the first
 * product. OnBindViewHolder maps each row position to a product index and hands product rows to
 * LoadProductDetailsInRow. That method fills the row, looks for a cached image in the database,
 * and otherwise starts BeginDownloadingImageAsync, which downloads, shrinks, caches and shows the
 * image. Every row uses one cell layout and only toggles widget visibility, and
 * ProductsListItemViewHolder.BoundItem guards the async image work against recycled holders.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Renroren.Droid.Controls;
using Renroren.Helpers;
using Renroren.Models.ShoppingLists;
using Renroren.ViewModels;
using Java.Lang;
using Newtonsoft.Json;
using Console = System.Console;
using String = System.String;
using StringBuilder = System.Text.StringBuilder;
using System.Globalization;

namespace Renroren.Droid.Views
{
    public class ProductsDetailListViewAdapter : Android.Support.V7.Widget.RecyclerView.Adapter
    {
        /// <summary>
        /// The view model's ProductsList instance as passed in by
        /// ShoppingListDetailView.LoadListView; checkbox clicks write AddedToCart straight into
        /// these items.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ProductListItem> productItemObject;
        private ShoppingListDetailViewModel shoppingListDetailViewModelObject;
        /// <summary>
        /// Total row count including the two or three leading layout rows, fixed when the adapter
        /// is built; a changed product list only shows after a new adapter is created.
        /// </summary>
        int listViewCount;
        /// <summary>
        /// The owning activity, used to rebuild the list after select/deselect all and to marshal
        /// image updates onto the UI thread.
        /// </summary>
        private readonly ShoppingListDetailView _context;

        /// <summary>
        /// Raised with the clicked holder's position, which counts the leading layout rows and is
        /// not a product index.
        /// </summary>
        public event EventHandler<int> ItemClick;

        public ProductsDetailListViewAdapter(System.Collections.ObjectModel.ObservableCollection<ProductListItem> productListItem, ShoppingListDetailView context, ShoppingListDetailViewModel viewModelObject, int listCount)
        {
            productItemObject = productListItem;
            this.shoppingListDetailViewModelObject = viewModelObject;
            _context = context;
            this.listViewCount = listCount;
        }

        public override int ItemCount
        {
            // Returns the count supplied by the activity rather than productItemObject.Count,
            // because that count already includes the header rows.
            get { return this.listViewCount; }
        }

        /// <summary>
        /// Builds an "R"-prefixed price with two decimals and shrinks the part from the decimal
        /// point on to 60% size; e.g. 12.5 gives "R12.50", the point is at index 3, and ".50"
        /// (indexes 3 to 6) is drawn smaller.
        /// </summary>
        protected SpannableStringBuilder convertProductPriceToDecimal(decimal value)
        {
            // Invariant culture with "f2" always yields a '.' separator, so the IndexOf below
            // never returns -1.
            var text = "R" + value.ToString("f2", CultureInfo.InvariantCulture);
            var styledText = new SpannableStringBuilder(text);
            int index = text.IndexOf('.');

            RelativeSizeSpan sizeSpan = new RelativeSizeSpan(0.60f);
            styledText.SetSpan(sizeSpan, index, text.Length, SpanTypes.ExclusiveExclusive);
            return styledText;
        }

        public override void OnBindViewHolder(Android.Support.V7.Widget.RecyclerView.ViewHolder holder, int position)
        {

            // Every branch sets the visibility of all widgets it uses, because a recycled holder
            // may still show another row type's widgets.
            if (position == 0)
            {
                ProductsListItemViewHolder productsItem = holder as ProductsListItemViewHolder;

                productsItem.ListName.Text = shoppingListDetailViewModelObject.WishName;
                productsItem.ListDate.Text = shoppingListDetailViewModelObject.ModifiedDate;

                productsItem.ListName.Visibility = ViewStates.Visible;
                productsItem.ListDate.Visibility = ViewStates.Visible;
                productsItem.ProductImage.Visibility = ViewStates.Gone;
                productsItem.ProductName.Visibility = ViewStates.Gone;
                productsItem.ProductDetail.Visibility = ViewStates.Gone;
                productsItem.ProductPrice.Visibility = ViewStates.Gone;
                productsItem.ProductCheckBox.Visibility = ViewStates.Gone;
                productsItem.seperator.Visibility = ViewStates.Gone;
                productsItem.SelectAll.Visibility = ViewStates.Gone;
                productsItem.DeselectAll.Visibility = ViewStates.Gone;
                productsItem.RecommendedByRenrorenImage.Visibility = ViewStates.Gone;
                productsItem.RecommendedByRenrorenText.Visibility = ViewStates.Gone;
            }
            else if (position == 1)
            {
                // Position 1 is the select/deselect bar; the list header and product widgets are
                // hidden.
                ProductsListItemViewHolder productsItem = holder as ProductsListItemViewHolder;
                productsItem.ProductImage.Visibility = ViewStates.Gone;
                productsItem.ProductName.Visibility = ViewStates.Gone;
                productsItem.ProductDetail.Visibility = ViewStates.Gone;
                productsItem.ProductPrice.Visibility = ViewStates.Gone;
                productsItem.ProductCheckBox.Visibility = ViewStates.Gone;

                productsItem.seperator.Visibility = ViewStates.Visible;
                productsItem.SelectAll.Visibility = ViewStates.Visible;
                productsItem.DeselectAll.Visibility = ViewStates.Visible;
                productsItem.RecommendedByRenrorenImage.Visibility = ViewStates.Gone;
                productsItem.RecommendedByRenrorenText.Visibility = ViewStates.Gone;

                productsItem.ListName.Visibility = ViewStates.Gone;
                productsItem.ListDate.Visibility = ViewStates.Gone;

                // After the view model command runs, LoadListView builds a fresh adapter so that
                // the checkboxes and header reflect the changed items.
                productsItem.SelectAll.Click += delegate
                {
                    shoppingListDetailViewModelObject.SelectAllCommand.Execute();
                    // Display the new data on the upper ProductListItemCell (i.e. The Last Updated, etc)
                    _context.LoadListView();
                };

                productsItem.DeselectAll.Click += delegate
                  {
                      shoppingListDetailViewModelObject.DeSelectAllCommand.Execute();
                      // Display the new data on the upper ProductListItemCell (i.e. The Last Updated, etc)
                      _context.LoadListView();
                  };
            }
            else if (position == 2)
            {
                ProductsListItemViewHolder productsItem = holder as ProductsListItemViewHolder;

                // Without promotional text, row 2 is the first product: 2 - 2 = index 0.
                if (string.IsNullOrWhiteSpace(shoppingListDetailViewModelObject.ListPromotionalText))
                {
                    productsItem.ListName.Visibility = ViewStates.Gone;
                    productsItem.ListDate.Visibility = ViewStates.Gone;

                    int properNewPosition = position - 2;
                    LoadProductDetailsInRow(productsItem, properNewPosition);
                }
                else
                {
                    // With promotional text, row 2 reuses the ListDate text view to show it and
                    // hides everything else.
                    productsItem.ListDate.Visibility = ViewStates.Visible;
                   productsItem.ListDate.Text = shoppingListDetailViewModelObject.ListPromotionalText;
                  

                    productsItem.ProductImage.Visibility = ViewStates.Gone;
                    productsItem.ProductName.Visibility = ViewStates.Gone;
                    productsItem.ProductDetail.Visibility = ViewStates.Gone;
                    productsItem.ProductPrice.Visibility = ViewStates.Gone;
                    productsItem.ProductCheckBox.Visibility = ViewStates.Gone;

                    productsItem.seperator.Visibility = ViewStates.Gone;
                    productsItem.SelectAll.Visibility = ViewStates.Gone;
                    productsItem.DeselectAll.Visibility = ViewStates.Gone;
                    productsItem.RecommendedByRenrorenImage.Visibility = ViewStates.Gone;
                    productsItem.RecommendedByRenrorenText.Visibility = ViewStates.Gone;
                    productsItem.ListName.Visibility = ViewStates.Gone;
                }
            }
            else
            {
                ProductsListItemViewHolder productsItem = holder as ProductsListItemViewHolder;

                // Product index is the position minus the leading rows; e.g. with promotional text
                // and 4 products, ItemCount is 7 and positions 3 to 6 map to indexes 0 to 3.
                int properNewPosition = 0;
                if(string.IsNullOrWhiteSpace(shoppingListDetailViewModelObject.ListPromotionalText))
                {
                    properNewPosition = position - 2;
                }
                else
                {
                    properNewPosition = position - 3;
                }

                LoadProductDetailsInRow(productsItem, properNewPosition);
            }
        }

        /// <summary>
        /// Async void, so callers don't wait; the row text and checkbox are filled synchronously
        /// and the image arrives after the awaits.
        /// </summary>
        private async void LoadProductDetailsInRow(ProductsListItemViewHolder itemView, int newPosition)
        {
            itemView.ProductImage.Visibility = ViewStates.Visible;
            itemView.ProductName.Visibility = ViewStates.Visible;
            itemView.ProductDetail.Visibility = ViewStates.Visible;
            itemView.ProductPrice.Visibility = ViewStates.Visible;
            itemView.ProductCheckBox.Visibility = ViewStates.Visible;

            itemView.ListName.Visibility = ViewStates.Gone;
            itemView.ListDate.Visibility = ViewStates.Gone;

            itemView.seperator.Visibility = ViewStates.Gone;
            itemView.SelectAll.Visibility = ViewStates.Gone;
            itemView.DeselectAll.Visibility = ViewStates.Gone;

            itemView.ProductName.Text = productItemObject[newPosition].ProductName;
            itemView.ProductPrice.TextFormatted = convertProductPriceToDecimal(productItemObject[newPosition].Price);
            itemView.ProductDetail.Text = productItemObject[newPosition].ProductDesc;
            itemView.ProductCheckBox.Checked = productItemObject[newPosition].AddedToCart;

            // Compares exactly with "Y", which is case-sensitive; any other value hides the
            // recommended badge.
            if (productItemObject[newPosition].ProductSponsoredIndicator.Equals("Y"))
            {
                itemView.RecommendedByRenrorenImage.Visibility = ViewStates.Visible;
                itemView.RecommendedByRenrorenText.Visibility = ViewStates.Visible;
            }
            else
            {
                itemView.RecommendedByRenrorenImage.Visibility = ViewStates.Gone;
                itemView.RecommendedByRenrorenText.Visibility = ViewStates.Gone;
            }

            // Removes the handler left by an earlier bind of this holder; otherwise a recycled row
            // would update the previous product's AddedToCart as well.
            if (itemView.CheckBoxClickHandler != null)
                itemView.ProductCheckBox.Click -= itemView.CheckBoxClickHandler;

            // Captures newPosition, so a click writes to the product this holder was bound to at
            // the time of binding.
            itemView.CheckBoxClickHandler = delegate {

                if (itemView.ProductCheckBox.Checked)
                    productItemObject[newPosition].AddedToCart = true;
                else
                    productItemObject[newPosition].AddedToCart = false;
            };
            itemView.ProductCheckBox.Click += itemView.CheckBoxClickHandler;

            ProductListItem boundItem = productItemObject[newPosition];
            // Recorded before awaiting so that, when the lookup finishes, the code can tell
            // whether the holder has been rebound to another product.
            itemView.BoundItem = boundItem;
            byte[] imageData = await ImageDownloadHelper.GetObjectFromDatabase(boundItem.ProductName);

            // The holder was recycled during the await, so the image for this product is dropped.
            if (itemView.BoundItem != boundItem)
                return;


            if (imageData != null)
            {
                Bitmap bmp = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);

                itemView.ProductImage.SetImageBitmap(bmp);
            }
            else
            {
                // No cached bytes for this product name, so the image is downloaded from
                // ProductImageUrl.
                BeginDownloadingImageAsync(productItemObject[newPosition], newPosition, itemView);
            }
        }

        // Create new views (invoked by the layout manager)
        public override Android.Support.V7.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // viewType is ignored: every row inflates the same ProductListItemCell, and
            // OnBindViewHolder decides which of its widgets are shown.
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ProductListItemCell, parent, false);

            return new ProductsListItemViewHolder(itemView, OnClick);
        }

        /// <summary>
        /// Forwards a holder's position to ItemClick subscribers, and does nothing when there are
        /// none.
        /// </summary>
        private void OnClick(int obj)
        {
            if (ItemClick != null)
                ItemClick(this, obj);
        }


        /// <summary>
        /// Downloads and shrinks the image, stores it on the item as a JSON string, then on the UI
        /// thread caches it for one hour under the product name and shows it if the holder is still
        /// bound to this item.
        /// </summary>
        private async void BeginDownloadingImageAsync(ProductListItem productListItem, int position, Android.Support.V7.Widget.RecyclerView.ViewHolder holder)
        {
            try
            {
                byte[] data = null;
                const int cachedTimeInHours = 1;

                data = await GetImageData(productListItem);

                // Json.NET serializes a byte array as a base64 string; if the download failed,
                // ProductImageBarcode is left unchanged.
                if (data != null)
                    productListItem.ProductImageBarcode = JsonConvert.SerializeObject(data);

                _context.RunOnUiThread(() =>
                {
                    // Get the viewholder object
                    ProductsListItemViewHolder currentHolder = holder as ProductsListItemViewHolder;

                    // The image is shown only if the database insert returns non-null, and the
                    // bitmap is decoded again from the stored JSON string.
                    if (productListItem.ProductImageBarcode != null && ImageDownloadHelper.InsertObjectIntoDatabase(productListItem.ProductName, data, cachedTimeInHours) != null)
                    {
                        // Constructing the image from the json object 
                        byte[] list = JsonConvert.DeserializeObject<byte[]>(productListItem.ProductImageBarcode);

                        Bitmap bmp = BitmapFactory.DecodeByteArray(list, 0, list.Length);
                        // Set the image within the view holder
                        if (currentHolder.BoundItem == productListItem)
                            currentHolder.ProductImage.SetImageBitmap(bmp);
                    }
                });
            }
            catch(System.Exception ex)
            {
                // Exceptions from the download, insert or decode end here, and the row keeps
                // whatever image it had.
                ex.ToString();
            }
        }

        /// <summary>
        /// Returns the downloaded image re-encoded by ImageCompressor, or null if the download is
        /// cancelled or fails.
        /// </summary>
        private async Task<byte[]> GetImageData(ProductListItem productListItem)
        {
            using (var webClient = new WebClient())
            {
                // The Uri is built outside the try, so a malformed URL throws to the caller, where
                // BeginDownloadingImageAsync's catch absorbs it.
                var uri = new Uri(productListItem.ProductImageUrl);
                byte[] data = null;
                try
                {
                    data = await webClient.DownloadDataTaskAsync(uri);
                }
                catch (TaskCanceledException)
                {
                    Console.WriteLine("Task Canceled!");
                    return null;
                }
                catch (System.Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                    return null;
                }

                return ImageCompressor(data);
            }
        }

        // Returns the image scaled to 150x150 and compressed as WebP
        public byte[] ImageCompressor(byte[] bitmapBytes)
        {
            Bitmap originalBitmap = BitmapFactory.DecodeByteArray(bitmapBytes, 0, bitmapBytes.Length);
            // Scales to exactly 150 by 150 without filtering, so the aspect ratio is not kept;
            // WebP quality 100 is used below.
            Bitmap compressImageBitmap = Bitmap.CreateScaledBitmap(originalBitmap, 150, 150,false);

            var ms = new System.IO.MemoryStream();
            compressImageBitmap.Compress(Bitmap.CompressFormat.Webp, 100, ms);

            return ms.ToArray();
        }
    }


    /// <summary>
    /// Holds every widget of the shared cell layout, plus the per-holder state needed when a holder
    /// is recycled.
    /// </summary>
    public class ProductsListItemViewHolder : Android.Support.V7.Widget.RecyclerView.ViewHolder
    {
        // Base Images and TextViews for ViewHolder
        public RenrorenTextView seperator { get; set; }
        public RenrorenTextView SelectAll { get; set; }
        public RenrorenTextView DeselectAll { get; set; }
        public ImageView ProductImage { get; set; }

        public RenrorenTextView ListName { get; set; }
        public RenrorenTextView ListDate { get; set; }

        public RenrorenTextView ProductName { get; set; }
        public RenrorenTextView ProductDetail { get; set; }
        public RenrorenTextView ProductPrice { get; set; }

        public Android.Support.V7.Widget.AppCompatCheckBox ProductCheckBox { get; set; }

        public ImageView RecommendedByRenrorenImage { get; set; }
        public RenrorenTextView RecommendedByRenrorenText { get; set; }

        /// <summary>
        /// The checkbox handler currently attached, kept so the next bind can detach it.
        /// </summary>
        public EventHandler CheckBoxClickHandler { get; set; }
        /// <summary>
        /// The product this holder last started loading; async image callbacks compare against it
        /// before setting a bitmap.
        /// </summary>
        public ProductListItem BoundItem { get; set; }

        /// <summary>
        /// Looks up every widget once and wires a click on the whole cell to report the holder's
        /// position to the adapter.
        /// </summary>
        public ProductsListItemViewHolder(View itemview, Action<int> listener) : base(itemview)
        {
            // Define all the widgets to be used within the cell
            ProductImage = itemview.FindViewById<ImageView>(Resource.Id.productImage);

            ListName = itemview.FindViewById<RenrorenTextView>(Resource.Id.listName);
            ListDate = itemview.FindViewById<RenrorenTextView>(Resource.Id.listDate);

            ProductName = itemview.FindViewById<RenrorenTextView>(Resource.Id.productName);
            ProductDetail = itemview.FindViewById<RenrorenTextView>(Resource.Id.productDetail);
            ProductPrice = itemview.FindViewById<RenrorenTextView>(Resource.Id.productPrice);

            ProductCheckBox = itemview.FindViewById<Android.Support.V7.Widget.AppCompatCheckBox>(Resource.Id.productCheckbox);
            seperator = itemview.FindViewById<RenrorenTextView>(Resource.Id.seperator);
            SelectAll = itemview.FindViewById<RenrorenTextView>(Resource.Id.selectAll);
            DeselectAll = itemview.FindViewById<RenrorenTextView>(Resource.Id.deselectAll);

            RecommendedByRenrorenImage = itemview.FindViewById<ImageView>(Resource.Id.sponsorImage);
            RecommendedByRenrorenText = itemview.FindViewById<RenrorenTextView>(Resource.Id.sponsorText);

            // Assign the view class a click listener
            itemview.Click += (sender, e) => listener(base.Position);
        }
    }
}
