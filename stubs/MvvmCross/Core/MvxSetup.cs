// Stand-in for MvvmCross (MvvmCross.Core): platform-independent setup; the Android setup derives from it.
// Initialize runs once per process (later calls return at once) until Reset, the test hook that forgets the setup
// (the IoC provider and singletons stay until the next Initialize replaces them, as a dying process keeps them for
// code still running in it). Order: new IoC provider; IMvxLogProvider + IMvxLog (write nothing);
// main-thread dispatcher (CreateMainThreadDispatcher, inline; also registered as IMvxViewDispatcher when it is one);
// InitializePlatformServices; IMvxMessenger, IMvxViewModelLoader, IMvxNavigationService; binding registries
// (FillTargetFactories, FillBindingNames, the value converters of the setup's own assembly); InitializeFirstChance;
// CreateApp, IMvxApplication, App.Initialize (which registers IMvxAppStart); InitializeLastChance.
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Converters;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Core
{
    public abstract class MvxSetup
    {
        private static readonly object InitializeLock = new object();

        public static MvxSetup Instance { get; private set; }

        public static bool IsInitialized => Instance != null;

        public IMvxApplication App { get; private set; }

        // Test hook: forget the setup so the next Initialize starts from scratch.
        public static void Reset()
        {
            lock (InitializeLock)
            {
                Instance = null;
            }
        }

        public virtual void Initialize()
        {
            lock (InitializeLock)
            {
                if (Instance != null)
                {
                    return;
                }
                InitializePrimary();
                InitializeSecondary();
                Instance = this;
            }
        }

        protected virtual void InitializePrimary()
        {
            var provider = CreateIocProvider();
            Mvx.IoCProvider = provider;
            provider.RegisterSingleton<IMvxIoCProvider>(provider);

            var logProvider = CreateLogProvider();
            provider.RegisterSingleton(logProvider);
            provider.RegisterSingleton(logProvider.GetLogFor("Default"));

            var dispatcher = CreateMainThreadDispatcher();
            provider.RegisterSingleton(dispatcher);
            if (dispatcher is IMvxViewDispatcher viewDispatcher)
            {
                provider.RegisterSingleton(viewDispatcher);
            }

            InitializePlatformServices();
        }

        protected virtual void InitializeSecondary()
        {
            var provider = Mvx.IoCProvider;
            provider.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            provider.RegisterSingleton<IMvxViewModelLoader>(new MvxViewModelLoader());
            provider.RegisterSingleton(CreateNavigationService());

            var targetFactories = new MvxTargetBindingFactoryRegistry();
            provider.RegisterSingleton<IMvxTargetBindingFactoryRegistry>(targetFactories);
            provider.RegisterSingleton<IMvxTargetBindingFactory>(targetFactories);
            FillTargetFactories(targetFactories);
            var bindingNames = new MvxBindingNameRegistry();
            provider.RegisterSingleton<IMvxBindingNameRegistry>(bindingNames);
            provider.RegisterSingleton<IMvxBindingNameLookup>(bindingNames);
            FillBindingNames(bindingNames);
            var valueConverters = new MvxValueConverterRegistry();
            provider.RegisterSingleton<IMvxValueConverterLookup>(valueConverters);
            valueConverters.Fill(new[] { GetType().Assembly });

            InitializeFirstChance();

            App = CreateApp();
            provider.RegisterSingleton(App);
            App.Initialize();

            InitializeLastChance();
        }

        protected virtual IMvxIoCProvider CreateIocProvider() => new MvxIoCProvider();

        protected virtual IMvxLogProvider CreateLogProvider() => new MvxNullLogProvider();

        protected virtual IMvxMainThreadDispatcher CreateMainThreadDispatcher() => new MvxMainThreadDispatcher();

        protected virtual IMvxNavigationService CreateNavigationService() => new MvxNavigationService();

        protected abstract IMvxApplication CreateApp();

        protected virtual void InitializePlatformServices()
        {
        }

        protected virtual void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
        }

        protected virtual void FillBindingNames(IMvxBindingNameRegistry registry)
        {
        }

        protected virtual void InitializeFirstChance()
        {
        }

        protected virtual void InitializeLastChance()
        {
        }
    }

    // Setup for an app class: CreateApp builds TApplication through IoC.
    public abstract class MvxSetup<TApplication> : MvxSetup
        where TApplication : class, IMvxApplication, new()
    {
        protected override IMvxApplication CreateApp() => Mvx.IoCProvider.IoCConstruct<TApplication>();
    }
}
