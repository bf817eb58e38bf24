/*
 * Inflates the layout of the ActiveScriptsViewModel list fragment through MvvmCross, so the
 * layout's bindings attach to the fragment's view model. It then adjusts the recycler view inside
 * that layout before returning it.
 */
using Android.OS;
using Android.Views;
using MvvmCross.Binding;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Logging;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Android.Support.V7.Widget;
using MvvmCross.Binding.BindingContext;
using Renroren.Droid.Controls;
using MvvmCross.Droid.Support.V7.RecyclerView;
using Android.Content;
using Renroren.ViewModels;

namespace Renroren.Droid.Views
{
    [Android.Runtime.Register("renroren.droid.views.ActiveScriptsFragment")]
    public class ActiveScriptsFragment : MvxFragment<ActiveScriptsViewModel>, IMvxBindingContextOwner
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // A null root leaves the inflated tree unattached; the fragment host attaches the
            // returned view.
            var view = this.BindingInflate(Resource.Layout.ActiveScriptsFragment, null);
            var recyclerView = view.FindViewById<MvxRecyclerView>(Resource.Id.activeScriptsRecyclerView);
            // With Focusable false the list itself cannot take focus; the item decoration is built
            // from this fragment's Context.
            recyclerView.Focusable = false;
            recyclerView.AddItemDecoration(new SimpleDividerItemDecoration(this.Context));

            return view;
        }
    }
}
