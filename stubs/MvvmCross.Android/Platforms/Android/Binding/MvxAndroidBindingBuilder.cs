// Stand-in for MvvmCross (MvvmCross.Platforms.Android.Binding.MvxAndroidBindingBuilder): the Android target
// bindings and default binding names the setup registers. Target bindings: "Visible" (bool) and "Visibility"
// (ViewStates or bool) on View, "Text" on TextView (two-way by default on EditText, through TextChanged), "Checked"
// on CompoundButton (two-way, through CheckedChange), "Bitmap" and "DrawableId" on ImageView; everything else falls back to the core's property/event
// bindings. Default names (set.Bind(view).To(...) without For): TextView Text, Button Click, CompoundButton Checked,
// MvxRecyclerView ItemsSource.
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Binding.Target;

namespace MvvmCross.Platforms.Android.Binding
{
    internal static class MvxAndroidBindingBuilder
    {
        public static void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
            registry.RegisterCustomBindingFactory<View>("Visible", view => new MvxViewVisibleTargetBinding(view));
            registry.RegisterCustomBindingFactory<View>("Visibility", view => new MvxViewVisibilityTargetBinding(view));
            registry.RegisterCustomBindingFactory<TextView>("Text", view => new MvxTextViewTextTargetBinding(view));
            registry.RegisterCustomBindingFactory<CompoundButton>("Checked", view => new MvxCompoundButtonCheckedTargetBinding(view));
            registry.RegisterCustomBindingFactory<ImageView>("Bitmap", view => new MvxImageViewBitmapTargetBinding(view));
            registry.RegisterCustomBindingFactory<ImageView>("DrawableId", view => new MvxImageViewDrawableIdTargetBinding(view));
        }

        public static void FillBindingNames(IMvxBindingNameRegistry registry)
        {
            registry.AddOrOverwrite(typeof(TextView), "Text");
            registry.AddOrOverwrite(typeof(Button), "Click");
            registry.AddOrOverwrite(typeof(CompoundButton), "Checked");
            registry.AddOrOverwrite(typeof(MvxRecyclerView), "ItemsSource");
        }
    }
}
