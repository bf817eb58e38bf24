// Stand-in for MvvmCross (MvvmCross.Platforms.Android.Core): runs the app's setup once per process. The
// application class registers its setup type (MvxAndroidApplication's constructor); the splash screen and every
// Mvx activity call EnsureInitialized, which creates that setup and runs Initialize the first time only.
// A new Application object stands for a new process here (Device.Launch after Device.Reset), so registering a
// setup type forgets any setup that already ran: a relaunched app runs a fresh setup.
// Test hook: Reset forgets the setup that ran (and calls the core MvxSetup.Reset) so the next EnsureInitialized runs a fresh setup; the registered setup type is kept.
using System;
using MvvmCross.Core;

namespace MvvmCross.Platforms.Android.Core
{
    public static class MvxAndroidSetupSingleton
    {
        private static readonly object Sync = new object();
        private static Type _setupType;
        private static MvxAndroidSetup _setup;

        public static void RegisterSetupType<TSetup>() where TSetup : MvxAndroidSetup, new()
        {
            lock (Sync)
            {
                _setupType = typeof(TSetup);
                if (_setup != null || MvxSetup.IsInitialized)
                {
                    _setup = null;
                    MvxSetup.Reset();
                }
            }
        }

        public static void EnsureInitialized()
        {
            lock (Sync)
            {
                if (_setup != null)
                {
                    return;
                }
                if (_setupType == null)
                {
                    if (MvxSetup.IsInitialized)
                    {
                        return;
                    }
                    throw new InvalidOperationException(
                        "No Android setup registered: the [Application] class must derive from MvxAndroidApplication<TSetup, TApp> (or MvxAppCompatApplication)");
                }
                var setup = (MvxAndroidSetup)Activator.CreateInstance(_setupType);
                setup.Initialize();
                _setup = setup;
            }
        }

        // Test hook (see the header).
        public static void Reset()
        {
            lock (Sync)
            {
                _setup = null;
                MvxSetup.Reset();
            }
        }
    }
}
