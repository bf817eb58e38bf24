/*
 * A MvvmCross fragment for the points list. OnCreateView inflates a bound layout, stops its
 * RecyclerView from taking focus and adds a divider decoration. No adapter or items are set in
 * code; BindingInflate attaches the layout's bindings to RenrorenPointsViewModel.
 */
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Renroren.Droid.Controls;
using Renroren.ViewModels;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace Renroren.Droid.Views
{
    [Register("renroren.droid.views.RenrorenPointsView")]
    public class RenrorenPointsView : MvxFragment<RenrorenPointsViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.renrorenPoints_view, null);
            var _recyclerView = view.FindViewById<MvvmCross.Droid.Support.V7.RecyclerView.MvxRecyclerView>(Resource.Id.recyclerView);
            // The list cannot take focus.
            _recyclerView.Focusable = false;
            _recyclerView.AddItemDecoration(new SimpleDividerItemDecoration(Context));

            return view;
        }
    }
}
