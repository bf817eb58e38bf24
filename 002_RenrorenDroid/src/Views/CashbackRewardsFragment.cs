/*
 * Builds the cashback rewards screen by inflating a data-bound layout for CashbackRewardsViewModel
 * and adding divider lines between the items of its recycler view.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Renroren.Droid.Controls;
using Renroren.ViewModels;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace Renroren.Droid.Views
{
    [Register("renroren.droid.views.CashbackRewardsFragment")]
    public class CashbackRewardsFragment : MvxFragment<CashbackRewardsViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // The layout is inflated without a parent, and this inflated root, not the base
            // result, is what the fragment returns.
            var ignored = this.BindingInflate(Resource.Layout.fragment_cashback_rewards, null);
            var view = ignored.FindViewById<MvvmCross.Droid.Support.V7.RecyclerView.MvxRecyclerView>(Resource.Id.cashbackrewards_recyclerview);
            view.Focusable = false;
            view.AddItemDecoration(new SimpleDividerItemDecoration(Context));
            return ignored;
        }
    }
}
