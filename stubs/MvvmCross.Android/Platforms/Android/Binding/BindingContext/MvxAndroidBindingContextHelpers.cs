// Stand-in for MvvmCross (MvvmCross.Platforms.Android.Binding.BindingContext): this.BindingInflate(layout, parent)
// on an Mvx activity or fragment. Inflates the layout with the owner's LayoutInflater and binds each view's
// local:MvxBind in the owner's binding context (see MvxLayoutInflaterHelper).
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;

namespace MvvmCross.Platforms.Android.Binding.BindingContext
{
    public static class MvxAndroidBindingContextHelpers
    {
        public static View BindingInflate(this IMvxBindingContextOwner owner, int resourceId, ViewGroup viewGroup)
            => BindingInflate(owner, resourceId, viewGroup, viewGroup != null);

        public static View BindingInflate(this IMvxBindingContextOwner owner, int resourceId, ViewGroup viewGroup, bool attachToRoot)
            => MvxLayoutInflaterHelper.BindingInflate(MvxLayoutInflaterHelper.InflaterFor(owner),
                owner.BindingContext ?? (owner.BindingContext = new MvxBindingContext()), resourceId, viewGroup, attachToRoot);
    }
}
