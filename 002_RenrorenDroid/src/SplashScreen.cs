/*
 * Launcher activity that shows the splash layout while MvvmCross starts the app. It is single-task
 * and kept out of history. RunAppStartAsync does nothing if no IMvxAppStart is registered.
 * Otherwise it starts the app, tries once more if the app is still not started, and finishes the
 * splash once the start succeeds.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using MvvmCross;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.ViewModels;
using System.Threading.Tasks;

namespace Renroren.Droid
{
    [Activity(MainLauncher = true, Theme = "@style/Theme.AppCompat", NoHistory = true, LaunchMode = LaunchMode.SingleTask)]
    [MvxActivityPresentation]
    public class SplashScreen : MvxSplashScreenAppCompatActivity
    {
        public SplashScreen() : base(Resource.Layout.Splash)
        {

        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
        }

        protected override void OnNewIntent(Android.Content.Intent intent)
        {
            base.OnNewIntent(intent);
        }

        protected async override Task RunAppStartAsync(Bundle bundle)
        {
            if (Mvx.IoCProvider.TryResolve(out IMvxAppStart startup))
            {
                await startup.StartAsync();

                // IsStarted is checked after the first await, so the second StartAsync runs only
                // when the first left the app unstarted.
                if(!startup.IsStarted)
                {
                   await startup.StartAsync();
                }
                else
                {
                    Finish();
                }
             }
        }
    }
}
