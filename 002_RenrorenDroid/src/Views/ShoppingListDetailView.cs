/*
 * A screen for one shopping list that turns the view model's products into a RecyclerView with
 * header rows. On creation it subscribes to RefreshShoppingListDetailView messages on the main
 * thread and binds a busy indicator to IsBusy. It then calls LoadListView, which the adapter also
 * calls after select/deselect all. A refresh message runs the view model's ShopOnlineCommand.
 * OnDestroy releases the subscription and the divider.
 */
using System.Net.Http;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Renroren.Droid.Controls;
using Renroren.Helpers;
using Renroren.Models.ShoppingLists;
using Renroren.ViewModels;
using Java.Lang;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views;
using Newtonsoft.Json;
using MvvmCross.Plugin.Messenger;
using Renroren.Models.AppOnlyDeals;
using Android.Text;
using Android.Text.Style;

namespace Renroren.Droid.Views
{
    [Activity(ResizeableActivity = true, Theme = "@style/AppTheme.Forms", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize)]
    public class ShoppingListDetailView : MvxActivity<ShoppingListDetailViewModel>
    {
        protected BindableHud BindableHud { get; set; }
        SimpleDividerItemDecoration _itemDecoration;
        private ProductsDetailListViewAdapter productsListAdapter;
        IMvxMessenger _messenger;
        MvxSubscriptionToken _token;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.ShoppingListDetailView);

            _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();

            // The token is kept so that OnDestroy can unsubscribe; the handler runs on the main
            // thread.
            _token = _messenger.SubscribeOnMainThread<RefreshShoppingListDetailView>(OnRefreshView);

            BindableHud = new BindableHud(this);

            var set = this.CreateBindingSet<ShoppingListDetailView, ShoppingListDetailViewModel>();
            set.Bind(BindableHud).For(b => b.Visible).To(vm => vm.IsBusy);
            set.Apply();

            LoadListView();
        }

        private void OnRefreshView(RefreshShoppingListDetailView message)
        {
            ViewModel.ShopOnlineCommand.Execute();
        }



        /// <summary>
        /// Each call creates a new divider and a new adapter and sizes the adapter from the current
        /// product count, so the rows always match the view model.
        /// </summary>
        public void LoadListView()
        {
            var rvItemNumbers = 0;

            // The row count adds the header and select bar, plus a promo row when there is text;
            // e.g. 5 products with promotional text gives 8 rows.
            if (string.IsNullOrWhiteSpace(ViewModel.ListPromotionalText))
            {
                rvItemNumbers = ViewModel.ProductsList.Count + 2;
            }
            else
            {
                rvItemNumbers = ViewModel.ProductsList.Count + 3;
            }

            var productsRecyleView = FindViewById<Android.Support.V7.Widget.RecyclerView>(Resource.Id.productsRecyclerView);
            _itemDecoration = new SimpleDividerItemDecoration(this);
            // Replaces the decoration's divider with the AppCompat list divider drawable.
            _itemDecoration._divider = Android.Support.V4.Content.ContextCompat.GetDrawable(this, Resource.Drawable.abc_list_divider_mtrl_alpha);
            productsRecyleView.AddItemDecoration(_itemDecoration);

            productsListAdapter = new ProductsDetailListViewAdapter(ViewModel.ProductsList, this, ViewModel, rvItemNumbers);
            productsRecyleView.SetAdapter(productsListAdapter);
            productsRecyleView.SetLayoutManager(new Android.Support.V7.Widget.LinearLayoutManager(this));
        }

        private void ProductsDetailListViewAdapter_ItemClick(object sender, int e)
        {
        }

        /// <summary>
        /// Unsubscribes before base teardown so that refresh messages no longer reach this
        /// activity.
        /// </summary>
        protected override void OnDestroy()
        {
            _messenger.Unsubscribe<RefreshShoppingListDetailView>(_token);
            _itemDecoration.Dispose();
            base.OnDestroy();
        }
    }
}
