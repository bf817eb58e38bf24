// Stand-in for MvvmCross (MvvmCross.Platforms.Android.Core): the Android setup on top of the core MvxSetup.
// Adds to the core order: the main-thread dispatcher is an MvxAndroidViewDispatcher bound to the device's main
// thread, handing navigation to the presenter there (CreateViewPresenter, built over AndroidViewAssemblies = the setup's own assembly + MvvmCross.Android);
// InitializePlatformServices registers IMvxAndroidCurrentTopActivity (the device's top activity), IMvxViewPresenter
// and IMvxChildViewModelCache; FillTargetFactories/FillBindingNames register the Android target bindings ("Visible",
// "Visibility" on View, two-way "Text" on TextView, "Checked" on CompoundButton, "Bitmap" and "DrawableId" on ImageView)
// and default binding names.
using System.Collections.Generic;
using System.Reflection;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Core;
using MvvmCross.Platforms.Android.Binding;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android.Core
{
    public abstract class MvxAndroidSetup : MvxSetup
    {
        private IMvxViewPresenter _presenter;

        protected IMvxViewPresenter Presenter => _presenter ??= CreateViewPresenter();

        protected virtual IEnumerable<Assembly> AndroidViewAssemblies => new List<Assembly>
        {
            GetType().Assembly,
            typeof(MvxAndroidSetup).Assembly
        };

        protected virtual IMvxViewPresenter CreateViewPresenter() => new MvxAndroidViewPresenter(AndroidViewAssemblies);

        protected override IMvxMainThreadDispatcher CreateMainThreadDispatcher() => new MvxAndroidViewDispatcher(Presenter);

        protected override void InitializePlatformServices()
        {
            var provider = Mvx.IoCProvider;
            // This stub registers only these three services; the MvvmCross Android setup registers
            // more, such as IMvxAndroidGlobals.
            provider.RegisterSingleton<IMvxAndroidCurrentTopActivity>(new MvxAndroidCurrentTopActivity());
            provider.RegisterSingleton<IMvxChildViewModelCache>(new MvxChildViewModelCache());
            provider.RegisterSingleton(Presenter);
        }

        protected override void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
            MvxAndroidBindingBuilder.FillTargetFactories(registry);
        }

        protected override void FillBindingNames(IMvxBindingNameRegistry registry)
        {
            MvxAndroidBindingBuilder.FillBindingNames(registry);
        }
    }

    // Android setup for an app class: CreateApp builds TApplication through IoC.
    public abstract class MvxAndroidSetup<TApplication> : MvxAndroidSetup
        where TApplication : class, IMvxApplication, new()
    {
        protected override IMvxApplication CreateApp() => Mvx.IoCProvider.IoCConstruct<TApplication>();
    }
}
