using System.Collections.Generic;
using System.Reflection;
using Android.Content;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Renroren.Droid.Bindings;
using Renroren.Interfaces;
using MvvmCross;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Exceptions;
using MvvmCross.ViewModels;

namespace Renroren.Droid
{
    public class Setup : MvxAppCompatSetup<App>
    {
        protected override void InitializeFirstChance()
        {
            base.InitializeFirstChance();

            Mvx.IoCProvider.RegisterSingleton<IEventLogger>(() => new Helpers.EventLogger());
            Mvx.IoCProvider.RegisterSingleton<ISecureStorage>(() => new Helpers.KeyVaultStorage());
            Mvx.IoCProvider.RegisterSingleton<IFileStorage>(() => new Helpers.FileStorage());
        }

        protected override IEnumerable<Assembly> AndroidViewAssemblies => new List<Assembly>(base.AndroidViewAssemblies)
        {
            typeof(MvxRecyclerView).Assembly
        };

        protected override void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
            registry.RegisterCustomBindingFactory<TextInputLayout>("Error", layout => new TextInputLayoutErrorBinding(layout));
            registry.RegisterCustomBindingFactory<EditText>("ImeAction", view => new EditTextImeActionBinding(view));
            registry.RegisterCustomBindingFactory<Controls.RenrorenTextView>("StyledText", view => new StyledTextTargetBinding(view));
            registry.RegisterCustomBindingFactory<View>("LayoutChange", view => new LayoutChangeCoordinatesTargetBinding(view));
            registry.RegisterCustomBindingFactory<View>("Frame", view => new ViewFrameConvertingTargetBindingLeft(view));

            base.FillTargetFactories(registry);
        }
    }
}
