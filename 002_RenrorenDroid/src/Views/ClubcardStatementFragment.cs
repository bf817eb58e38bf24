/*
 * Sets up a MvvmCross fragment shown in the global navigation's content frame. It inflates a bound
 * layout, adds dividers to the list, loads a page into an embedded web view with scripts on, hides
 * the host activity's loader overlay, and binds a progress HUD to the view model's busy state. All
 * of this happens in OnCreateView, and the HUD bindings only take effect once Apply runs at the
 * end.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Renroren.Droid;
using Renroren.Droid.Controls;
using Renroren.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace Renroren.Droid.Views
{
    [Register("renroren.droid.views.ClubcardStatementFragment")]
    [MvxFragmentPresentation(typeof(GlobalNavigationViewModel), Resource.Id.frame_content)]
    public class ClubcardStatementFragment : BaseFragment<ClubcardStatementViewModel>
    {
        /// <summary>
        /// Divider decoration for the statement list; a new one is built each time the view is
        /// created.
        /// </summary>
        SimpleDividerItemDecoration _itemDecoration;
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // BindingInflate attaches the layout's declared bindings to the ViewModel. The null
            // parent leaves the view unattached, and it is returned for the framework to place.
            var view = this.BindingInflate(Resource.Layout.clubcard_statement_view, null);
            var _recyclerView = view.FindViewById<MvvmCross.Droid.Support.V7.RecyclerView.MvxRecyclerView>(Resource.Id.recyclerView);
            _itemDecoration =
                new SimpleDividerItemDecoration(Activity.ApplicationContext);
            _recyclerView.AddItemDecoration(_itemDecoration);
            var mpg = view.FindViewById<WebView>(Resource.Id.webView);

            // Scripts are enabled before LoadUrl so the first load already runs them.
            mpg.Settings.JavaScriptEnabled = true;
            mpg.SetWebViewClient(new MyClubCardRewardsFragment.HelloWebViewClient());
            mpg.LoadUrl("https://www.xamarin.com/university");

            // The loader is looked up on the host activity, not in this fragment's view, so this
            // hides an overlay the activity owns.
            RelativeLayout progressBar = Activity.FindViewById<RelativeLayout>(Resource.Id.loaderRelative);
            progressBar.Visibility = ViewStates.Gone;

            BindableHud = new BindableHud(Activity);

            //Create the fluent binding description set
            var set = this.CreateBindingSet<ClubcardStatementFragment, ClubcardStatementViewModel>();

            //Bind Hud
            set.Bind(BindableHud)
               .For(b => b.Visible)
               .To(vm => vm.IsBusy);

            set.Bind(BindableHud)
               .For(b => b.Message)
               .To(vm => vm.BusyMessage);

            // Until Apply runs, neither HUD binding is registered, so the HUD would not follow
            // IsBusy or BusyMessage.
            set.Apply();

            return view;
        }
    }
}
