using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Akavache;
using Android.App;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Microsoft.AspNetCore.Builder;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Plugin.Geolocator;
using Plugin.Media;
using Plugin.Permissions;
using Plugin.Settings;
using RenrorenApi;
using RenrorenApi.State;
using Renroren.Helpers;
using Renroren.ViewModels;
using Xamarin.Essentials;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Renroren.Tests
{
    /// <summary>
    /// Boots the program as the example does (the device launches MainApplication, then SplashScreen; Setup, App and
    /// the app start follow) against the API stand-in started in-process on a free loopback port, with a freshly
    /// installed app: settings, caches and device hooks cleared.
    /// As on Android, the app's views, bindings and view models belong to the device's main thread: a test taps
    /// (<see cref="Tap"/>) and types (<see cref="OnMainThread(Action)"/>) there, and reads what is on screen there
    /// (<see cref="WaitFor"/>, <see cref="Shown{T}"/>). Dispose stops the app and its main thread, so work the app
    /// left running cannot reach the next test's app.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        protected static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);

        /// <summary>The ClubCard holder seeded in the API stand-in (stubs/RenrorenApi/seed.json).</summary>
        protected const string SeededEmail = "thandi@example.com";

        protected const string SeededPassword = "Password1";

        private readonly List<IMvxViewModel> _navigated = new List<IMvxViewModel>();

        private readonly List<Exception> _crashes = new List<Exception>();

        protected AppTest()
        {
            Api = ApiHost.Start("http://127.0.0.1:0");
            Environment.SetEnvironmentVariable("RENROREN_API", Api.Address());
            ClearDevice(clearData: true);
            MarkWalkthroughSeen(true);
        }

        protected WebApplication Api { get; }

        protected ApiState State => Api.State();

        /// <summary>The app's saved settings (UserSettings) of the running launch.</summary>
        protected static IUserSettings Settings => Mvx.IoCProvider.Resolve<IUserSettings>();

        /// <summary>Every view model navigated to since the launch, in order.</summary>
        protected IReadOnlyList<IMvxViewModel> Navigated
        {
            get
            {
                lock (_navigated)
                {
                    return _navigated.ToList();
                }
            }
        }

        /// <summary>Starts the app as Android does and waits for the first screen after the splash.</summary>
        protected void Launch()
        {
            lock (_navigated)
            {
                _navigated.Clear();
            }

            Device.ActivityCreated += OnActivityCreated;
            Device.Launch(typeof(Renroren.Droid.MainApplication).Assembly);
            WaitFor(() => Device.CurrentActivity is IMvxView, "the first screen");
        }

        /// <summary>Kills the app and starts it again, keeping what it saved on the device.</summary>
        protected void Relaunch()
        {
            Device.ActivityCreated -= OnActivityCreated;
            _crashes.AddRange(Device.Crashes);
            Device.Reset(clearData: false);
            Launch();
        }

        /// <summary>Launches the app and signs in from the start screen as a user does; returns the home shell.</summary>
        protected GlobalNavigationViewModel SignIn(string username = SeededEmail, string password = SeededPassword)
        {
            Launch();
            Click("Sign in");
            Login(username, password);
            return Shown<GlobalNavigationViewModel>();
        }

        /// <summary>On the sign-in screen: types the user name and password and taps sign in; returns the screen.</summary>
        protected LoginViewModel Login(string username, string password)
        {
            var login = Shown<LoginViewModel>();
            Type("Email or ClubCard no.", username);
            Type("Password", password);
            Click("Sign in");
            return login;
        }

        /// <summary>
        /// Waits until the home has made its start calls; the last is the app version check, which the API records.
        /// </summary>
        protected void WaitForHome(string email = SeededEmail)
        {
            WaitFor(() =>
            {
                lock (State.Sync)
                {
                    return State.FindUserByEmail(email).AppVersion != null;
                }
            }, "the home's version check");
        }

        /// <summary>The view model of type T on screen: the top activity's or one of its fragments'.</summary>
        protected T Shown<T>() where T : class, IMvxViewModel
        {
            T shown = null;
            WaitFor(() => (shown = OnScreen().OfType<T>().LastOrDefault()) != null, typeof(T).Name + " on screen");
            return shown;
        }

        /// <summary>The view models on screen now: the top activity's, then its fragments'.</summary>
        protected static IEnumerable<IMvxViewModel> OnScreen()
        {
            return ViewsOf(Device.CurrentActivity).Select(view => view.ViewModel).Where(viewModel => viewModel != null);
        }

        /// <summary>The views of an activity: the activity, then its fragments.</summary>
        protected static IEnumerable<IMvxView> ViewsOf(Android.App.Activity activity)
        {
            if (activity is IMvxView view)
            {
                yield return view;
            }

            if (activity is FragmentActivity host)
            {
                foreach (var fragment in host.SupportFragmentManager.Fragments.OfType<IMvxView>())
                {
                    yield return fragment;
                }
            }
        }

        /// <summary>
        /// The views the user sees now, read on the main thread: the top activity's window, its fragments' views in it,
        /// lists laid out (as a phone lays out a list on screen).
        /// </summary>
        protected static IReadOnlyList<View> Seen()
        {
            return OnMainThread(() =>
            {
                var seen = new List<View>();
                if (Device.CurrentActivity != null)
                {
                    Collect(Device.CurrentActivity.Window.DecorView, seen);
                }

                return seen;
            });
        }

        private static void Collect(View view, List<View> seen)
        {
            if (view.Visibility != ViewStates.Visible)
            {
                return;
            }

            seen.Add(view);
            if (view is RecyclerView list && list.GetAdapter() != null && list.ChildCount != list.GetAdapter().ItemCount)
            {
                list.LayoutItems();
            }

            for (var i = 0; i < (view as ViewGroup)?.ChildCount; i++)
            {
                Collect(((ViewGroup)view).GetChildAt(i), seen);
            }
        }

        /// <summary>The texts shown on screen now, the fields' error messages among them.</summary>
        protected static IReadOnlyList<string> Texts()
        {
            return OnMainThread(() => Seen()
                .Select(view => view is TextInputLayout field ? (field.ErrorEnabled ? field.Error : null) : (view as TextView)?.Text)
                .Where(text => !string.IsNullOrEmpty(text))
                .ToList());
        }

        /// <summary>Waits for the first shown view that matches, read on the main thread; the timeout lists the texts shown.</summary>
        protected static T Find<T>(Func<T, bool> match, string what) where T : View
        {
            var clock = Stopwatch.StartNew();
            T found;
            while ((found = OnMainThread(() => Seen().OfType<T>().LastOrDefault(view => view.Enabled && match(view)))) == null)
            {
                if (clock.Elapsed > Timeout)
                {
                    throw new TimeoutException($"Timed out waiting for {what}. Shown: " + string.Join(" | ", Texts()));
                }

                Thread.Sleep(20);
            }

            return found;
        }

        /// <summary>Waits until a text shown on screen holds the text.</summary>
        protected static void WaitForText(string text)
        {
            var clock = Stopwatch.StartNew();
            while (!Texts().Any(shown => shown.Contains(text)))
            {
                if (clock.Elapsed > Timeout)
                {
                    throw new TimeoutException($"Timed out waiting for \"{text}\" on screen. Shown: " + string.Join(" | ", Texts()));
                }

                Thread.Sleep(20);
            }
        }

        /// <summary>Taps the shown view labelled so: its text or its content description.</summary>
        protected static void Click(string label)
        {
            Find<View>(view => (view as TextView)?.Text == label || view.ContentDescription == label, $"a view labelled \"{label}\"")
                .PerformClick();
        }

        /// <summary>Types the text into the shown field with this hint (its own, or its TextInputLayout's).</summary>
        protected static void Type(string hint, string text)
        {
            var field = Find<EditText>(edit => edit.Hint == hint || (edit.Parent as TextInputLayout)?.Hint == hint, $"a field \"{hint}\"");
            OnMainThread(() => field.Text = text);
        }

        /// <summary>The latest view model of type T navigated to since the launch (whether or not it is on screen).</summary>
        protected T NavigatedTo<T>() where T : class, IMvxViewModel
        {
            T found = null;
            WaitFor(() => (found = Navigated.OfType<T>().LastOrDefault()) != null, "navigation to " + typeof(T).Name);
            return found;
        }

        /// <summary>Waits until the condition, read on the app's main thread, holds.</summary>
        protected static void WaitFor(Func<bool> condition, string what)
        {
            var clock = Stopwatch.StartNew();
            while (!OnMainThread(condition))
            {
                if (clock.Elapsed > Timeout)
                {
                    throw new TimeoutException("Timed out waiting for " + what + ". On screen: " +
                        string.Join(", ", OnMainThread(() => OnScreen().Select(vm => vm.GetType().Name).ToList())));
                }

                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Taps the button bound to the command: runs command.Execute(parameter) on the app's main thread and returns
        /// once it has been dispatched (what the command goes on doing asynchronously is not waited for).
        /// </summary>
        protected static void Tap(IMvxCommand command, object parameter = null)
        {
            OnMainThread(() => command.Execute(parameter));
        }

        /// <summary>
        /// Runs the work on the app's main thread, as the views do (e.g. a field typed into sets its view model's
        /// property), and waits for it; on the test's thread when no app runs.
        /// </summary>
        protected static void OnMainThread(Action work)
        {
            if (Device.Application == null)
            {
                work();
                return;
            }

            Device.RunOnMainThread(work);
        }

        /// <summary>Reads a value on the app's main thread (see <see cref="OnMainThread(Action)"/>).</summary>
        protected static T OnMainThread<T>(Func<T> read)
        {
            var value = default(T);
            OnMainThread(() => { value = read(); });
            return value;
        }

        /// <summary>
        /// Stops the app (its main thread runs what is queued, tears the app down and stops) and the API stand-in; then
        /// fails the test if the app crashed on its main thread meanwhile (on a phone it would have closed).
        /// </summary>
        public void Dispose()
        {
            Device.ActivityCreated -= OnActivityCreated;
            _crashes.AddRange(Device.Crashes);
            ClearDevice(clearData: true);
            Environment.SetEnvironmentVariable("RENROREN_API", null);
            Api.StopAsync().GetAwaiter().GetResult();
            Api.DisposeAsync().AsTask().GetAwaiter().GetResult();
            Assert.True(_crashes.Count == 0, "The app crashed on its main thread: " + string.Join("\n", _crashes));
        }

        private void OnActivityCreated(Android.App.Activity activity)
        {
            if (Mvx.IoCProvider != null && Mvx.IoCProvider.TryResolve(out IMvxNavigationService navigation) && _subscribed != navigation)
            {
                _subscribed = navigation;
                navigation.AfterNavigate += (sender, args) =>
                {
                    lock (_navigated)
                    {
                        _navigated.Add(args.ViewModel);
                    }
                };
            }
        }

        private IMvxNavigationService _subscribed;

        /// <summary>The intro walkthrough shows before the first sign-in of a fresh install; most tests start past it.</summary>
        protected static void MarkWalkthroughSeen(bool seen)
        {
            CrossSettings.Current.AddOrUpdateValue(nameof(IUserSettings.MustShowWalkthrough), seen ? bool.FalseString : null);
        }

        private static void ClearDevice(bool clearData)
        {
            Device.Reset(clearData);
            CrossSettings.Current.Clear();
            Preferences.Clear();
            BlobCache.LocalMachine = new InMemoryBlobCache();
            BlobCache.InMemory = new InMemoryBlobCache();
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            CrossPermissions.Reset();
            CrossMedia.CameraPhotoPath = null;
            CrossMedia.GalleryPhotoPath = null;
            CrossGeolocator.CurrentPosition = null;
            CrossGeolocator.PositionError = null;
        }

        /// <summary>Taps the list row (a RecyclerView item) that shows the text, as a tap on the text lands on its row.</summary>
        protected static void ClickRow(string text)
        {
            var shown = Find<TextView>(view => view.Text == text && RowOf(view) != null, $"a list row showing \"{text}\"");
            OnMainThread(() => RowOf(shown)).PerformClick();
        }

        private static View RowOf(View view)
        {
            for (; view?.Parent is View parent; view = parent)
            {
                if (parent is RecyclerView)
                {
                    return view;
                }
            }

            return null;
        }
    }
}
