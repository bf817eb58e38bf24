/*
 * Shows the shop menu inside the main navigation activity: a fixed list of five shop entries in a
 * recycler view and a promotional banner image. A one-way binding copies the view model's
 * IsPromotionalBannerImageLoaded flag into this fragment. When that flag turns true and a banner
 * URL is present, the banner is read from a local cache, or downloaded and then cached. List taps
 * go through ShopOnlineCommand, which maps each entry's title to a view model command, and the
 * banner button opens the promotion.
 */
using System;
using Android.Runtime;
using Android.Views;
using Android.OS;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Android.Graphics;
using MvvmCross.Droid.Support.V7.RecyclerView;
using Android.Widget;
using Renroren.Helpers;
using System.Net;
using Akavache;
using System.Reactive.Linq;
using Renroren.Droid.Controls;
using Android.Support.V7.Widget;
using Android.Content;
using Java.Lang;

namespace Renroren.Droid.Views
{
    [MvvmCross.Platforms.Android.Presenters.Attributes.MvxFragmentPresentation(typeof(Renroren.ViewModels.GlobalNavigationViewModel), 
        Resource.Id.content_frame, 
        ActivityHostViewModelType = typeof(Renroren.ViewModels.GlobalNavigationViewModel), 
        FragmentContentId = Resource.Id.content_frame, 
        PopBackStack = MvvmCross.Platforms.Android.Presenters.Attributes.MvxPopBackStack.Is)]
    [global::Android.Runtime.Register ("renroren.droid.views.ShopMenuFragment")]
    public class ShopMenuFragment : BaseFragment<Renroren.ViewModels.ShopMenuViewModel>
    {
        ObservableCollection<ShopOnlineItem> _shopOnlineItemList;
        SimpleDividerItemDecoration _itemDecoration;
        ImageButton promtotionsImage;

        /// <summary>
        /// Backing field of IsPromotionalBannerImageLoaded; assign through the property so the
        /// download trigger runs.
        /// </summary>
        public bool _isPromotionalBannerImageLoaded;
        public bool IsPromotionalBannerImageLoaded
        {
            get => _isPromotionalBannerImageLoaded;
            set
            {
                // Only a change starts work, and only a change to true with a non-blank banner URL
                // starts a download. A repeated binding of the same value does nothing.
                if(_isPromotionalBannerImageLoaded != value)
                {
                    _isPromotionalBannerImageLoaded = value;
                    if (_isPromotionalBannerImageLoaded && !string.IsNullOrWhiteSpace(ViewModel.PromotionalBannerResponse.BannerImageUrl))
                    {
                        DownloadPromotionalBannerImageInBackgroundAsync(ViewModel.PromotionalBannerResponse.BannerImageUrl);
                    }
                }
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.fragment_shop_menu, null);

            // Exceptions during binding and list setup are swallowed, so the fragment still
            // returns its view.
            try
            {
                var bindingSet = this.CreateBindingSet<ShopMenuFragment, Renroren.ViewModels.ShopMenuViewModel>();
                BindableHud = new BindableHud(Activity);
                bindingSet.Bind(BindableHud).For(b => b.Visible).To(vm => vm.IsBusy);
                bindingSet.Bind(BindableHud).For(b => b.Message).To(vm => vm.BusyMessage);

                // One-way: the view model drives the flag and the fragment never writes back.
                bindingSet.Bind(this)
                .For(b => b.IsPromotionalBannerImageLoaded)
                .To(vm => vm.IsPromotionalBannerImageLoaded)
                .Mode(MvxBindingMode.OneWay);

                // Apply pushes the view model's current values, so the property setter above can
                // already fire here.
                bindingSet.Apply();

                // Shop Items
                _shopOnlineItemList = new ObservableCollection<ShopOnlineItem>();
                // These titles double as keys in OnItemClick. A title changed here must also
                // change there, or taps on that entry do nothing, since the switch has no default.
                _shopOnlineItemList.Add(new ShopOnlineItem() { Title = "Shop promotions", Image = BitmapFactory.DecodeResource(Resources, Resource.Drawable.shop_category) });
                _shopOnlineItemList.Add(new ShopOnlineItem() { Title = "Shop categories", Image = BitmapFactory.DecodeResource(Resources, Resource.Drawable.shop_categories) });
                _shopOnlineItemList.Add(new ShopOnlineItem() { Title = "Order OTC medication", Image = BitmapFactory.DecodeResource(Resources, Resource.Drawable.otpMedication) });
                _shopOnlineItemList.Add(new ShopOnlineItem() { Title = "My lists", Image = BitmapFactory.DecodeResource(Resources, Resource.Drawable.list) });
                _shopOnlineItemList.Add(new ShopOnlineItem() { Title = "Track my online order", Image = BitmapFactory.DecodeResource(Resources, Resource.Drawable.trackMyOrder) });

                var recyclerView = view.FindViewById<MvvmCross.Droid.Support.V7.RecyclerView.MvxRecyclerView>(Resource.Id.recyclerView);
                _itemDecoration = new SimpleDividerItemDecoration(this.Activity.ApplicationContext);
                recyclerView.AddItemDecoration(_itemDecoration);
                recyclerView.ItemsSource = _shopOnlineItemList;
                // The recycler passes the tapped ShopOnlineItem to this command.
                recyclerView.ItemClick = (ICommand)ShopOnlineCommand;
                promtotionsImage = view.FindViewById<ImageButton>(Resource.Id.promotionsBannerImage);

                var headerView = Activity.FindViewById<Android.Widget.RelativeLayout>(Resource.Id.maincontent_header);
                headerView.Visibility = ViewStates.Visible;

                // Covers a view recreated while the property already held true. The setter sees no
                // change in that case, so the banner would otherwise not load into the new image
                // button.
                if (IsPromotionalBannerImageLoaded && ViewModel.IsPromotionalBannerImageLoaded && !string.IsNullOrWhiteSpace(ViewModel.PromotionalBannerResponse.BannerImageUrl))
                {
                    DownloadPromotionalBannerImageInBackgroundAsync(ViewModel.PromotionalBannerResponse.BannerImageUrl);
                }
            }
            catch (System.Exception)
            {
            }

            promtotionsImage.Click += delegate
            {
                ViewModel.OpenPromotionalBannerCommand.Execute();
            };
            return view;
        }

        MvxCommand<ShopOnlineItem> _shopOnlineCommand;
        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public MvxCommand<ShopOnlineItem> ShopOnlineCommand => _shopOnlineCommand ?? (_shopOnlineCommand = new MvxCommand<ShopOnlineItem>(OnItemClick));

        async void OnItemClick(ShopOnlineItem shopOnlineItem)
        {
            switch(shopOnlineItem.Title)
            {
                case "Shop promotions":
                    ViewModel.ShowShopPromotionsCommand.Execute();
                    break;

                case "Shop categories":
                    ViewModel.ShowShoppingCategoryCommand.Execute();
                    break;

                case "Order OTC medication":
                    ViewModel.OrderOTCCommand.Execute();
                    break;

                case "My lists":
                    ViewModel.ShowShoppinglistCommand.Execute();
                    break;

                case "Track my online order":
                    ViewModel.TrackMyOrderCommand.Execute();
                    break;
            }
        }

        private async void DownloadPromotionalBannerImageInBackgroundAsync(string imageUrl)
        {
            // Reads cached bytes under a fixed key; a null result sends the code to the download
            // branch.
            var cachedPromotionalBannerImage = await ImageDownloadHelper.GetObjectFromDatabase("Shop Menu Promotion Banner");
            // Passed to the cache insert as the entry's lifetime, one hour by its name.
            var cachedTimeInHours = 1;

            if (cachedPromotionalBannerImage != null)
            {
                var bitmap = BitmapFactory.DecodeByteArray(cachedPromotionalBannerImage, 0, cachedPromotionalBannerImage.Length);
                promtotionsImage.SetImageBitmap(bitmap);
            }
            else
            {
                WebClient client = new WebClient();
                byte[] imageBytes = null;

                try
                {
                    // Sets the process-wide allowed protocols to TLS 1.0, 1.1 and 1.2 before the
                    // request; the setting also applies to later requests made through the same
                    // process.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    imageBytes = await client.DownloadDataTaskAsync(imageUrl);
                    // The bytes are cached before they are decoded, so a later call within the
                    // cache time reads them instead of downloading again.
                    ImageDownloadHelper.InsertObjectIntoDatabase("Shop Menu Promotion Banner", imageBytes, cachedTimeInHours);

                    var bitmap = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
                    promtotionsImage.SetImageBitmap(bitmap);
                }
                catch (System.Threading.Tasks.TaskCanceledException)
                {
                    // A cancelled or failed download is only logged; the image button keeps
                    // whatever it already showed.
                    Console.WriteLine("Task Canceled!");
                }
                catch (System.Exception ee)
                {
                    Console.WriteLine(ee.ToString());
                }
            }
        }

        /// <summary>
        /// Rows are built once in OnCreateView. Its plain auto-properties raise no change
        /// notifications, so later edits would not refresh a row.
        /// </summary>
        public class ShopOnlineItem : MvxNotifyPropertyChanged
        {
            public Bitmap Image { get; set; }
            public string Title { get; set; }
        }
    }
}
