/*
 * Shows the historical scripts tab as an MvvmCross fragment bound to HistoricalScriptsViewModel.
 * It inflates a layout that carries its own bindings, then adjusts the recycler view inside it,
 * while the list rows come from those layout bindings.
 */
using Android.OS;
using Android.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Graphics;
using Renroren.Models;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Renroren.ViewModels;
using Renroren.Droid.Controls;
using MvvmCross.Core;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Android.Content;
using Android.Runtime;
using Android.Webkit;

namespace Renroren.Droid.Views
{
    [Android.Runtime.Register("renroren.droid.views.HistoricalScriptsFragment")]
    public class HistoricalScriptsFragment : MvxFragment<HistoricalScriptsViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // BindingInflate ties the layout's bindings to this fragment's view model. A null root
            // means the view is not attached to the container here; the framework adds the
            // returned view itself.
            var view = this.BindingInflate(Resource.Layout.padmednet_historical_scripts_view, null);

            var list = view.FindViewById<MvvmCross.Droid.Support.V7.RecyclerView.MvxRecyclerView>(Resource.Id.Tab_HistoricalScriptsFragment_RecyclerView);

            list.Focusable = false;
            // Draws a divider between rows. The fragment's Context is passed so the decoration can
            // resolve its resources.
            list.AddItemDecoration(new SimpleDividerItemDecoration(Context));

            return view;
        }
    }
}
