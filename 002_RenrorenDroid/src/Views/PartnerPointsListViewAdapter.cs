/*
 * Binds partner point entries to a RecyclerView, showing each entry's value as text plus a logo.
 * For each bound row it first asks ImageDownloadHelper for cached bytes keyed by the entry's Name.
 * On a miss, it downloads the logo, shrinks it to a 300x300 WebP, stores it in the cache and on
 * the entry, and shows it on the UI thread. Because these steps are asynchronous, the image is set
 * only when the holder still sits at the position it was bound for. Row taps are relayed as
 * positions through ItemClick.
 */
using Android.Content;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Renroren.Helpers;
using Renroren.Models;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Threading.Tasks;
using ModernHttpClient;
using System.Collections.ObjectModel;
using Android.App;
using Android.Telephony;
using System.Linq;

namespace Renroren.Droid.Views
{
    public class PartnerPointsListViewAdapter : RecyclerView.Adapter
    {
        public event EventHandler<int> ItemClick;
        public ObservableCollection<PartnerPoints> partnerPointsListItem;
        private readonly Context _context;

        /// <summary>
        /// The context must be an Activity, because the download path casts it to run work on the
        /// UI thread.
        /// </summary>
        public PartnerPointsListViewAdapter(ObservableCollection<PartnerPoints> partnerPoints, Context context)
        {
            this.partnerPointsListItem = partnerPoints;
            _context = context;
        }

        public override int ItemCount
        {
            get
            {
                // A null list counts as empty, so the view shows no rows instead of throwing.
                if (partnerPointsListItem == null)
                    return 0;
                return partnerPointsListItem.Count;
            }
        }

        public async override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var vh = holder as PartnerPointsViewHolder;
            vh.Caption.Text = partnerPointsListItem[position].Value.ToString();

            var data = await ImageDownloadHelper.GetObjectFromDatabase(partnerPointsListItem[position].Name);
            if (data != null)
            {
                Bitmap myImg = BitmapFactory.DecodeByteArray(data, 0, data.Length);
                // The holder may have been recycled for another row during the await. Comparing
                // AdapterPosition with position keeps a late image from landing in the wrong row.
                if (vh.AdapterPosition == position)
                    vh.Image.SetImageBitmap(myImg);
            }
            else
            {
                BeginDownloadingImageAsync(partnerPointsListItem[position], position, vh);
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new PartnerPointsViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.partnerPointsItemLayout, parent, false), OnClick);
        }

        /// <summary>
        /// Receives the clicked position from the view holder and raises ItemClick with this
        /// adapter as sender.
        /// </summary>
        void OnClick(int obj)
        {
            ItemClick?.Invoke(this, obj);
        }

        private async void BeginDownloadingImageAsync(PartnerPoints productListItem, int position, RecyclerView.ViewHolder holder)
        {
            try
            {
                var cachedTimeInHours = 1;
                var data = await GetImageData(productListItem);
                if (data != null)
                {
                    // Newtonsoft writes a byte array as a base64 JSON string, so the entry keeps
                    // the compressed logo as text. It is turned back into bytes on the UI thread
                    // below.
                    productListItem.PartnerLogoImageBarcode = JsonConvert.SerializeObject(data);
                }


                ((Activity)_context).RunOnUiThread(() =>
                {
                    var currentPartnerPointsViewHolder = holder as PartnerPointsViewHolder;

                    if (productListItem.PartnerLogoImageBarcode != null)
                    {
                        // The cache entry is keyed by Name and given a cache time of 1
                        // (cachedTimeInHours). The image is decoded and shown only when the insert
                        // returns a non-null result.
                        if(ImageDownloadHelper.InsertObjectIntoDatabase(productListItem.Name, data, cachedTimeInHours) != null){
                            var byteAry = productListItem.PartnerLogoImageBarcode;
                            var bytes = JsonConvert.DeserializeObject<byte[]>(byteAry);
                            Bitmap myImg = BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
                            if (currentPartnerPointsViewHolder.AdapterPosition == position)
                                currentPartnerPointsViewHolder.Image.SetImageBitmap(myImg);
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
        /// Returns null when the download fails or is cancelled, and the caller then stores nothing
        /// new on the entry.
        /// </summary>
        private async Task<byte[]> GetImageData(PartnerPoints productListItem)
        {
            var webClient = new WebClient();
            var uri = new Uri(productListItem.PartnerLogoImageUrl);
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
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                return null;
            }

            return ImageCompressor(data);
        }

        public byte[] ImageCompressor(byte[] bitmapBytes)
        {
            // Scaling to a fixed 300x300 ignores aspect ratio: a 600x200 logo becomes 300x300 and
            // is stretched vertically. Filtering is off. Quality 100 is the top of Compress's 0 to
            // 100 scale.
            var bitmap = Bitmap.CreateScaledBitmap(BitmapFactory.DecodeByteArray(bitmapBytes, 0, bitmapBytes.Length), 300, 300, false);
            var outStream = new System.IO.MemoryStream();
            bitmap.Compress(Bitmap.CompressFormat.Webp, 100, outStream);
            return outStream.ToArray();
        }

    }
}
