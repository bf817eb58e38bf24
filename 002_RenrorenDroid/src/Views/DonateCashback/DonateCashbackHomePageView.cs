/*
 * Lists charities from the view model with a logo, name and description, and routes a row tap to
 * HelpingHandTrustServiceCommand with the row position. OnCreate binds a busy overlay to IsBusy
 * and subscribes to RefreshDonateCashbackView messages; each message reruns SetupView, which
 * rebuilds the list and the cashback totals. OnResume asks the view model for data, and OnDestroy
 * drops the subscription. A row's logo comes from a local cache first. Otherwise a placeholder is
 * shown while the image is downloaded, shrunk, cached for one hour and shown if the row still
 * holds that item.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Renroren.Droid.Controls;
using Renroren.Droid.Helpers;
using Renroren.ViewModels.DonateCashback;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using Renroren.Helpers;
using Renroren.Models.DonateCashback;

namespace Renroren.Droid.Views.DonateCashback
{
    [Activity(Theme = "@style/AppTheme.Forms", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden, ResizeableActivity = true)]
    public class DonateCashbackHomePageView : MvxActivity<DonateCashbackHomePageViewModel>
    {
        private IMvxMessenger _messenger;
        /// <summary>
        /// Subscription handle; OnDestroy passes it back to the messenger to stop refresh messages.
        /// </summary>
        private MvxSubscriptionToken _token;
        private ScrollView _backgroundView;

        // DonateCashback
        private RecyclerView _donateCashbackRecyclerView;
        private DonateCashbackRecyclerViewAdapter _donateCashbackRecyclerViewAdapter;
        private RecyclerView.LayoutManager _donateCashbackLayoutManager;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            RequestWindowFeature(WindowFeatures.NoTitle);

            SetContentView(Resource.Layout.DonateCashbackView);

            var bindableHud = new BindableHud(this);

            var set = this.CreateBindingSet<DonateCashbackHomePageView, DonateCashbackHomePageViewModel>();
            // The loading overlay is visible exactly while the view model's IsBusy is true.
            set.Bind(bindableHud).For(b => b.Visible).To(vm => vm.IsBusy);
            set.Apply();

            _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // SubscribeOnMainThread delivers each refresh on the UI thread, which SetupView needs
            // because it touches views.
            _token = _messenger.SubscribeOnMainThread<RefreshDonateCashbackView>(OnRefreshView);

            SetupView();
            _backgroundView = FindViewById<ScrollView>(Resource.Id.backgroundView);
            _backgroundView.Visibility = ViewStates.Gone;
        }

        private void OnRefreshView(RefreshDonateCashbackView message)
        {
            SetupView();
        }

        /// <summary>
        /// Rebuilds the list on each call with a new layout manager and a new adapter over the view
        /// model's current Charities, then fills the two cashback labels, showing a null total as
        /// empty text. Any exception inside is caught and discarded, so a failing step ends the
        /// rest of the setup silently.
        /// </summary>
        private void SetupView()
        {
            try
            {
                _backgroundView.Visibility = ViewStates.Visible;
                _donateCashbackRecyclerView = FindViewById<RecyclerView>(Resource.Id.donate_cashback_recyclerview);
                _donateCashbackRecyclerView.HasFixedSize = true;
                _donateCashbackLayoutManager = new LinearLayoutManager(this);
                _donateCashbackRecyclerView.SetLayoutManager(_donateCashbackLayoutManager);

                _donateCashbackRecyclerViewAdapter = new DonateCashbackRecyclerViewAdapter(ViewModel.Charities, this);
                _donateCashbackRecyclerViewAdapter.ItemClick += OnItemClick;
                _donateCashbackRecyclerView.SetAdapter(_donateCashbackRecyclerViewAdapter);

                var dividerItemDecoration = new SimpleDividerItemDecoration(this);
                _donateCashbackRecyclerView.AddItemDecoration(dividerItemDecoration);

                FindViewById<TextView>(Resource.Id.txtCashBack).Text = ViewModel.Cashback ?? "";
                FindViewById<TextView>(Resource.Id.txtCashbackDonated).Text = ViewModel.CashbackDonated ?? "";
            }
            catch (Exception)
            {
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Runs on each return to the screen, including the first one after OnCreate, so the
            // data is fetched again every time the screen becomes visible.
            ViewModel.GetDonateCashbackData();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Stops refresh messages for this activity once it is destroyed.
            _messenger.Unsubscribe<RefreshDonateCashbackView>(_token);
        }


        private void OnItemClick(object sender, int position)
        {
            // The row position is passed as the command parameter, so it indexes the same
            // Charities list the adapter shows.
            ViewModel.HelpingHandTrustServiceCommand.Execute(position);
        }

        public class DonateCashbackRecyclerViewAdapter : RecyclerView.Adapter
        {
            public event EventHandler<int> ItemClick;
            public ObservableCollection<CharityListItem> charityList;

            /// <summary>
            /// Used to reach the activity's UI thread once a download finishes; it is cast to
            /// Activity there, so it must be one.
            /// </summary>
            private readonly Android.Content.Context _context;

            public DonateCashbackRecyclerViewAdapter(ObservableCollection<CharityListItem> listItems, Android.Content.Context context)
            {
                _context = context;
                charityList = listItems;
            }

            public override int ItemCount
            {
                get
                {
                    // A null list, for example before Charities is loaded, yields no rows rather
                    // than an error.
                    if (charityList == null)
                    {
                        return 0;
                    }

                    return charityList.Count;
                }
            }


            /// <summary>
            /// This is async void, so RecyclerView does not wait for it. By the time the cache
            /// lookup returns, the holder may have been rebound to another row.
            /// </summary>
            public override async void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                var viewHolder = holder as DonateCashbackRecyclerViewHolder;
                var charityImageBarcode = await ImageDownloadHelper.GetObjectFromDatabase(charityList[position].CharityLogo);
                // Drops a stale result: if the holder now shows a different position, that newer
                // bind sets its own image and text.
                if (viewHolder.AdapterPosition != position)
                {
                    return;
                }
                if (charityImageBarcode != null)
                {
                    var charityImage = BitmapFactory.DecodeByteArray(charityImageBarcode, 0, charityImageBarcode.Length);
                    viewHolder.charityImage.SetImageBitmap(charityImage);
                }
                else
                {
                    viewHolder.charityImage.SetImageResource(Resource.Drawable.charity_default);
                    // The placeholder stays until the download completes, and is replaced only if
                    // the holder still shows this position.
                    BeginDownloadingImageAsync(charityList[position], position, holder);
                }
                viewHolder.charityTitle.Text = charityList[position].CharityName;
                viewHolder.charityDescription.Text = charityList[position].CharityDescription;
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                return new DonateCashbackRecyclerViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ListItem_DonateCashback, parent, false), OnClick);
            }

            private void OnClick(int position)
                => ItemClick?.Invoke(this, position);

            /// <summary>
            /// Fire-and-forget download for one row. On success the bytes are stored on the item as
            /// a JSON string, which Json.NET writes as Base64. On the UI thread they are then put
            /// in the cache for cachedTimeInHours (1) and decoded back for display. Any exception,
            /// including one from URL parsing or compression, is caught here and ignored.
            /// </summary>
            private async void BeginDownloadingImageAsync(CharityListItem item, int position, RecyclerView.ViewHolder holder)
            {
                try
                {
                    byte[] data = null;
                    var cachedTimeInHours = 1;
                    data = await GetImageData(item);

                    if (data != null)
                    {
                        item.CharityImageBarcode = JsonConvert.SerializeObject(data);
                    }

                    ((Activity)_context).RunOnUiThread(() =>
                    {
                        var item_holder = holder as DonateCashbackRecyclerViewHolder;

                        // The image is shown only when the item holds data and the cache insert
                        // returned a non-null result.
                        if (item.CharityImageBarcode != null && ImageDownloadHelper.InsertObjectIntoDatabase(item.CharityLogo, data, cachedTimeInHours) != null)
                        {
                            var cachedData = JsonConvert.DeserializeObject<byte[]>(item.CharityImageBarcode);
                            var cachedImage = BitmapFactory.DecodeByteArray(cachedData, 0, cachedData.Length);

                            // Same stale-holder check as in OnBindViewHolder, because the row may
                            // have been recycled during the download.
                            if (item_holder.AdapterPosition == position)
                            {
                                item_holder.charityImage.SetImageBitmap(cachedImage);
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
            /// Downloads the logo from the URL in CharityLogo. A cancelled or failed download
            /// returns null, which leaves the placeholder in place. A successful download goes
            /// through ImageCompressor, and any exception it throws reaches the caller.
            /// </summary>
            private async Task<byte[]> GetImageData(CharityListItem item)
            {
                WebClient client = new WebClient();

                Uri uri = new Uri(item.CharityLogo);
                byte[] imageData = null;

                try
                {
                    imageData = await client.DownloadDataTaskAsync(uri);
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

                return ImageCompressor(imageData);
            }


            /// <summary>
            /// Decodes the bytes, scales them to exactly 300 by 300 pixels without filtering, and
            /// re-encodes them as WebP at quality 100. The aspect ratio is not kept: a 600 by 200
            /// logo becomes 300 by 300, halved in width and stretched in height.
            /// </summary>
            public byte[] ImageCompressor(byte[] bitmapBytes)
            {
                var scaledImage = Bitmap.CreateScaledBitmap(BitmapFactory.DecodeByteArray(bitmapBytes, 0, bitmapBytes.Length), 300, 300, false);
                var ms = new MemoryStream();
                scaledImage.Compress(Bitmap.CompressFormat.Webp, 100, ms);
                return ms.ToArray();
            }
        }

        public class DonateCashbackRecyclerViewHolder : RecyclerView.ViewHolder
        {
            public ImageView charityImage { get; set; }
            public RenrorenTextView charityTitle { get; set; }
            public RenrorenTextView charityDescription { get; set; }

            public DonateCashbackRecyclerViewHolder(View itemview, Action<int> listener)
            : base(itemview)
            {
                charityImage = itemview.FindViewById<ImageView>(Resource.Id.donateCashbackCharityImage);
                charityTitle = itemview.FindViewById<RenrorenTextView>(Resource.Id.donateCashbackCharityTitle);
                charityDescription = itemview.FindViewById<RenrorenTextView>(Resource.Id.donateCashbackCharityDescription);
                // Position is read at tap time, so the callback gets the row the holder currently
                // shows.
                itemview.Click += (sender, e) => listener(Position);
            }
        }
    }
}
