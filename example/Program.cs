// Plays Android's part and no more: launches the app as the device would (the [Application] class, its OnCreate,
// then the MainLauncher activity) and prints each screen that opens, with the view model it shows.
using System;
using System.Diagnostics;
using System.Threading;
using Android.App;
using MvvmCross.Views;

namespace Renroren.Example
{
    public static class Program
    {
        public static int Main()
        {
            Device.ActivityCreated += activity => Console.WriteLine(
                $"{activity.GetType().Name} ({(activity as IMvxView)?.ViewModel?.GetType().Name ?? "no view model"})");

            Device.Launch(typeof(Renroren.Droid.MainApplication).Assembly);

            var clock = Stopwatch.StartNew();
            while (Device.CurrentActivity is Renroren.Droid.SplashScreen && clock.Elapsed < TimeSpan.FromSeconds(10))
            {
                Thread.Sleep(50);
            }

            return Device.CurrentActivity is IMvxView ? 0 : 1;
        }
    }
}
