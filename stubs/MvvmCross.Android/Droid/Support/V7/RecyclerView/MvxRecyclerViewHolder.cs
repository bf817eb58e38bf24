// Stand-in for MvvmCross (MvvmCross.Droid.Support.V7.RecyclerView.MvxRecyclerViewHolder): a view holder whose
// binding context's DataContext is the item it shows.
using Android.Views;
using MvvmCross.Binding.BindingContext;

namespace MvvmCross.Droid.Support.V7.RecyclerView
{
    public class MvxRecyclerViewHolder : global::Android.Support.V7.Widget.RecyclerView.ViewHolder, IMvxBindingContextOwner
    {
        public MvxRecyclerViewHolder(View itemView, IMvxBindingContext context)
            : base(itemView)
        {
            BindingContext = context;
        }

        public IMvxBindingContext BindingContext { get; set; }

        public object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }
    }
}
