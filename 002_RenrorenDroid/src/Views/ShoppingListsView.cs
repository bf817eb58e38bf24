/*
 * A screen listing the user's shopping lists in an MvxRecyclerView with divider lines between
 * rows. OnCreate sets up the layout and decoration and binds the inherited BindableHud's
 * visibility to the view model's IsBusy. OnDestroy disposes the decoration.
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
using Renroren.ViewModels;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Views;
using ModernHttpClient;

namespace Renroren.Droid.Views
{
    [Activity(ResizeableActivity = true, Theme = "@style/AppTheme.Forms", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize)]
    public class ShoppingListsView : BaseActivity<ShoppingListsViewModel>
    {
        SimpleDividerItemDecoration _itemDecoration;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.ShoppingListsView);

            // The recycler is an MvvmCross view, and its rows are not assigned in this class.
            var recycler = FindViewById<MvxRecyclerView>(Resource.Id.shoppingListsMvxRecyclerView);

            _itemDecoration = new SimpleDividerItemDecoration(this);

            recycler.AddItemDecoration(_itemDecoration);

            // Use MvxFluentBindingDescriptionSet to bind view and viewmodel
            var set = this.CreateBindingSet<ShoppingListsView, ShoppingListsViewModel>();
            // BindableHud comes from BaseActivity; the HUD is visible while IsBusy is true.
            set.Bind(BindableHud).For(b => b.Visible).To(vm => vm.IsBusy);
            set.Apply();

          
        }

        protected override void OnDestroy()
        {
            // The decoration created in OnCreate is disposed before base teardown.
            _itemDecoration.Dispose();
            base.OnDestroy();
        }
    }
}
