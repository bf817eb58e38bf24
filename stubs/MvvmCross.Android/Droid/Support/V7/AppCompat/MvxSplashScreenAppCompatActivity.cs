// Stand-in for MvvmCross (MvvmCross.Droid.Support.V7.AppCompat.MvxSplashScreenAppCompatActivity): the launcher
// activity. OnCreate shows the splash layout, runs the setup if it has not run (MvxAndroidSetupSingleton), then
// RunAppStartAsync (default: IMvxAppStart.StartAsync when not started yet). An exception thrown before
// RunAppStartAsync's first real await surfaces from OnCreate; a later one is traced (Android would crash).
using System.Diagnostics;
using System.Threading.Tasks;
using Android.OS;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.ViewModels;

namespace MvvmCross.Droid.Support.V7.AppCompat
{
    public abstract class MvxSplashScreenAppCompatActivity : MvxAppCompatActivity
    {
        private readonly int _resourceId;

        protected MvxSplashScreenAppCompatActivity(int resourceId = 0)
        {
            _resourceId = resourceId;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            if (_resourceId != 0)
            {
                SetContentView(_resourceId);
            }
            MvxAndroidSetupSingleton.EnsureInitialized();
            var start = RunAppStartAsync(bundle);
            if (start.IsFaulted)
            {
                start.GetAwaiter().GetResult();
            }
            else if (!start.IsCompleted)
            {
                start.ContinueWith(
                    t => Trace.WriteLine($"{GetType().Name}: app start failed: {t.Exception}"),
                    TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        protected virtual async Task RunAppStartAsync(Bundle bundle)
        {
            if (Mvx.IoCProvider.TryResolve(out IMvxAppStart startup) && !startup.IsStarted)
            {
                await startup.StartAsync();
            }
        }

        internal override void AttachViewModel()
        {
        }
    }
}
