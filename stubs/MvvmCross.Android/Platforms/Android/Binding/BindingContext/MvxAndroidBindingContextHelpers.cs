// Stand-in for MvvmCross (MvvmCross.Platforms.Android.Binding.BindingContext): this.BindingInflate(layout, parent)
// on an Mvx activity or fragment. Inflates the layout with the owner's LayoutInflater (MvxBind attributes in
// layouts are not read: the project's layouts carry none; bindings are made in code with binding sets).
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
            => MvxLayoutInflaterHelper.InflaterFor(owner).Inflate(resourceId, viewGroup, attachToRoot);
    }
}
