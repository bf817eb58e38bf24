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
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Plugin.Geolocator;
using Plugin.Media;
using Plugin.Permissions;
using Plugin.Settings;
using Renroren.Droid;
using Renroren.Droid.Views;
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
    /// (<see cref="Click"/>) and types (<see cref="Type"/>) on the views shown there, and reads what is on screen there
    /// (<see cref="WaitForText"/>, <see cref="Shown{T}"/>). Dispose stops the app and its main thread, so work the app
    /// left running cannot reach the next test's app.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        /// <summary>
        /// Each wait gets this long on its own. WaitForText restarts the clock for every text, so
        /// three texts may take up to 45 seconds.
        /// </summary>
        protected static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);

        /// <summary>The ClubCard holder seeded in the API stand-in (stubs/RenrorenApi/seed.json).</summary>
        protected const string SeededEmail = "thandi@example.com";

        protected const string SeededPassword = "Password1";

        private readonly List<IMvxViewModel> _navigated = new List<IMvxViewModel>();

        private readonly List<Exception> _crashes = new List<Exception>();

        protected AppTest()
        {
            // Port 0 lets the OS pick a free port. This is why the address is read back from the
            // started host rather than written here.
            Api = ApiHost.Start("http://127.0.0.1:0");
            Environment.SetEnvironmentVariable("RENROREN_API", Api.Address());
            // ClearDevice must run first: it clears CrossSettings, which would wipe the
            // walkthrough mark set next.
            ClearDevice(clearData: true);
            MarkWalkthroughSeen(true);
        }

        protected WebApplication Api { get; }

        protected ApiState State => Api.State();

        /// <summary>Changes the API stand-in's data under its lock.</summary>
        protected void EditApi(Action<ApiState> change)
        {
            // Take the same lock that the readers below take, so a test never sees the data half
            // changed.
            lock (State.Sync)
            {
                change(State);
            }
        }

        /// <summary>The app's saved settings (UserSettings) of the running launch.</summary>
        protected static IUserSettings Settings => Mvx.IoCProvider.Resolve<IUserSettings>();

        /// <summary>Every view model navigated to since the launch, in order.</summary>
        protected IReadOnlyList<IMvxViewModel> Navigated
        {
            get
            {
                // The AfterNavigate handler adds to this list under the same lock. Callers get a
                // copy they can enumerate while navigation goes on.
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

            // Subscribe before launching, so the navigation service is hooked when the first
            // activity is created. Otherwise the first navigations would be missed.
            Device.ActivityCreated += OnActivityCreated;
            Device.Launch(typeof(Renroren.Droid.MainApplication).Assembly);
            // Waits for an MvvmCross view on top; Launch does not return while the splash is the
            // top activity unless it is one.
            WaitFor(() => Device.CurrentActivity is IMvxView, "the first screen");
        }

        /// <summary>Kills the app and starts it again, keeping what it saved on the device.</summary>
        protected void Relaunch()
        {
            // Unsubscribe first, because Launch subscribes again. Two handlers would record each
            // navigation twice.
            Device.ActivityCreated -= OnActivityCreated;
            // Crashes of the killed launch are taken before the reset, so Dispose still fails the
            // test for them.
            _crashes.AddRange(Device.Crashes);
            Device.Reset(clearData: false);
            Launch();
        }

        /// <summary>Launches the app and signs in from the start screen as a user does; returns the home shell.</summary>
        protected GlobalNavigationViewModel SignIn(string username = SeededEmail, string password = SeededPassword)
        {
            Launch();
            // Two different taps share this label: this one is on the start screen, and Login taps
            // the form's own "Sign in".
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
            // The activity comes before its fragments, so when both hold a T, the fragment's view
            // model wins.
            WaitFor(() => (shown = OnScreen().OfType<T>().LastOrDefault()) != null, typeof(T).Name + " on screen");
            return shown;
        }

        /// <summary>The view models on screen now: the top activity's, then its fragments'.</summary>
        protected static IEnumerable<IMvxViewModel> OnScreen()
        {
            // Views without a view model yet are skipped rather than yielding null.
            return ViewsOf(Device.CurrentActivity).Select(view => view.ViewModel).Where(viewModel => viewModel != null);
        }

        /// <summary>The views of an activity: the activity, then its fragments.</summary>
        protected static IEnumerable<IMvxView> ViewsOf(Android.App.Activity activity)
        {
            if (activity is IMvxView view)
            {
                yield return view;
            }

            // Only support-library fragments are listed; an activity that is not a
            // FragmentActivity contributes only itself.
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
            // A view that is Invisible or Gone hides its whole subtree, so its children are not
            // visited.
            if (view.Visibility != ViewStates.Visible)
            {
                return;
            }

            seen.Add(view);
            // Rows are laid out only when the count differs from the adapter's. A list that
            // already shows every item keeps its row views, so views found earlier stay valid.
            if (view is RecyclerView list && list.GetAdapter() != null && list.ChildCount != list.GetAdapter().ItemCount)
            {
                list.LayoutItems();
            }

            // For a view that is not a ViewGroup the bound is null, and i < null is false, so the
            // loop does not run.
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
            // Disabled views never match, so a greyed-out button is waited past rather than
            // tapped. With several matches, the one collected last (deepest and latest in the
            // tree) is taken.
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

        /// <summary>Waits until, for each text, a text shown on screen holds it.</summary>
        protected static void WaitForText(params string[] texts)
        {
            foreach (var text in texts)
            {
                var clock = Stopwatch.StartNew();
                // The match is a substring test. "R500" is found inside "Pay R500 now".
                while (!Texts().Any(shown => shown.Contains(text)))
                {
                    if (clock.Elapsed > Timeout)
                    {
                        throw new TimeoutException($"Timed out waiting for \"{text}\" on screen. Shown: " + string.Join(" | ", Texts()));
                    }

                    Thread.Sleep(20);
                }
            }
        }

        /// <summary>Taps the shown view labelled so: its text or its content description.</summary>
        protected static void Click(string label)
        {
            Find<View>(view => IsLabelled(view, label), $"a view labelled \"{label}\"").PerformClick();
        }

        protected static bool IsLabelled(View view, string label) => (view as TextView)?.Text == label || view.ContentDescription == label;

        /// <summary>Types the text into the shown field with this hint (its own, or its TextInputLayout's).</summary>
        protected static void Type(string hint, string text)
        {
            var field = Field(hint);
            // The field is found first, off the main thread. Setting its text on the main thread
            // lets the binding update the view model as typing would.
            OnMainThread(() => field.Text = text);
        }

        /// <summary>The shown field with this hint: its own, or its TextInputLayout's.</summary>
        protected static EditText Field(string hint)
        {
            // Compares against the EditText's own hint or against its direct parent
            // TextInputLayout's, exactly.
            return Find<EditText>(edit => edit.Hint == hint || (edit.Parent as TextInputLayout)?.Hint == hint, $"a field \"{hint}\"");
        }

        /// <summary>Taps a tab of the home shell (0 Home, 1 ClubCard, 2 Pharmacy, 3 Shop, 4 More) and returns the view model it shows.</summary>
        protected T SelectTab<T>(int position) where T : class, IMvxViewModel
        {
            // With several shells in the back stack, the last one listed is used.
            var shell = Device.Activities.OfType<GlobalNavigationView>().Last();
            var before = Navigated.Count;
            OnMainThread(() => shell.FindViewById<TabLayout>(Resource.Id.tabs).GetTabAt(position).Select());
            T shown = null;
            // Only a view model navigated to after the tap counts. A tab of the same type shown
            // earlier does not satisfy the wait.
            WaitFor(() => (shown = shell.SupportFragmentManager.Fragments.OfType<IMvxView>().Select(f => f.ViewModel).OfType<T>()
                .FirstOrDefault(Navigated.Skip(before).Contains)) != null, "the tab showing " + typeof(T).Name);
            return shown;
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
            // The condition runs on the main thread, so it may read views and view models
            // directly. It is polled every 20 ms.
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
        /// Runs the work on the app's main thread, as the views do (e.g. a field typed into sets its view model's
        /// property), and waits for it; on the test's thread when no app runs.
        /// </summary>
        protected static void OnMainThread(Action work)
        {
            // Before Launch or after a reset there is no app; the work then runs inline on the
            // caller's thread.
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
            // Cleanup comes before the assert, so a crashed test still leaves the device, variable
            // and port clear for the next test.
            Device.ActivityCreated -= OnActivityCreated;
            _crashes.AddRange(Device.Crashes);
            ClearDevice(clearData: true);
            Environment.SetEnvironmentVariable("RENROREN_API", null);
            // Stopped before being disposed; the port is released before the next test starts a
            // host.
            Api.StopAsync().GetAwaiter().GetResult();
            Api.DisposeAsync().AsTask().GetAwaiter().GetResult();
            Assert.True(_crashes.Count == 0, "The app crashed on its main thread: " + string.Join("\n", _crashes));
        }

        private void OnActivityCreated(Android.App.Activity activity)
        {
            // Relaunching brings a new navigation service, which is subscribed once. Further
            // activities of the same launch find it already subscribed and add no second handler.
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
            // Seen stores "False" under MustShowWalkthrough's name. Not seen passes null, as on a
            // fresh install that never wrote the key.
            CrossSettings.Current.AddOrUpdateValue(nameof(IUserSettings.MustShowWalkthrough), seen ? bool.FalseString : null);
        }

        private static void ClearDevice(bool clearData)
        {
            Device.Reset(clearData);
            CrossSettings.Current.Clear();
            Preferences.Clear();
            // Fresh caches keep cached responses of one test from being served to the next.
            BlobCache.LocalMachine = new InMemoryBlobCache();
            BlobCache.InMemory = new InMemoryBlobCache();
            // Every device hook goes back to its default: online, permissions reset, no photo to
            // return and no position or position error.
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            CrossPermissions.Reset();
            CrossMedia.CameraPhotoPath = null;
            CrossMedia.GalleryPhotoPath = null;
            CrossGeolocator.CurrentPosition = null;
            CrossGeolocator.PositionError = null;
        }

        /// <summary>
        /// Taps the shown list row that shows the text (a tap on a row's text lands on its row), or, given a label, the
        /// view so labelled (text or content description) in that row.
        /// </summary>
        protected static void ClickRow(string text, string label = null)
        {
            var row = Row(text, label);
            (label == null ? row : OnMainThread(() => Within(row).Last(view => IsLabelled(view, label)))).PerformClick();
        }

        /// <summary>The texts shown in the list row that shows the text, in order.</summary>
        protected static IReadOnlyList<string> RowTexts(string text)
        {
            var row = Row(text);
            return OnMainThread(() => Within(row).OfType<TextView>().Select(view => view.Text).Where(shown => !string.IsNullOrEmpty(shown)).ToList());
        }

        private static View Row(string text, string label = null)
        {
            // A row is a direct child of a RecyclerView. The text must equal a label inside it
            // exactly, not just be contained.
            return Find<View>(view => view.Parent is RecyclerView && Within(view).Any(shown => IsLabelled(shown, text))
                && (label == null || Within(view).Any(shown => IsLabelled(shown, label))), $"a list row showing \"{text}\" and \"{label}\"");
        }

        private static List<View> Within(View view)
        {
            var seen = new List<View>();
            Collect(view, seen);
            return seen;
        }

        /// <summary>In the dialog shown last, taps the button or the single-choice row labelled so.</summary>
        protected static void ClickInDialog(string label)
        {
            AlertDialog dialog = null;
            // The last showing dialog must offer the label, either as one of its buttons or as one
            // of its items.
            WaitFor(() => (dialog = Device.Dialogs.LastOrDefault(shown => shown.IsShowing)) != null
                && (DialogButton(dialog, label) != null || dialog.Items.Contains(label)), $"a dialog offering \"{label}\"");
            OnMainThread(() =>
            {
                var button = DialogButton(dialog, label);
                // A button wins over an item with the same label.
                if (button != null)
                {
                    button.PerformClick();
                }
                else
                {
                    dialog.ClickItem(dialog.Items.ToList().IndexOf(label));
                }
            });
        }

        private static Button DialogButton(AlertDialog dialog, string label)
        {
            // GetButton gives null for a button the dialog lacks, hence the null check on its
            // text.
            return new[] { DialogButtonType.Positive, DialogButtonType.Negative, DialogButtonType.Neutral }
                .Select(which => dialog.GetButton((int)which))
                .FirstOrDefault(button => button?.Text == label);
        }

        /// <summary>
        /// Taps the field with this hint (its own, or its TextInputLayout's), which opens a single-choice dialog once its
        /// list has loaded (tapped again until then), and picks the item.
        /// </summary>
        protected static void Pick(string hint, string item)
        {
            var field = Field(hint);
            AlertDialog dialog = null;
            WaitFor(() =>
            {
                // The field is tapped again on every poll (every 20 ms) until a dialog holding the
                // item shows. A tap made before the list loads opens nothing.
                dialog = Device.Dialogs.LastOrDefault(shown => shown.IsShowing && shown.Items.Contains(item));
                if (dialog == null)
                {
                    field.PerformClick();
                }

                return dialog != null;
            }, $"a list holding \"{item}\"");
            OnMainThread(() => dialog.ClickItem(dialog.Items.ToList().IndexOf(item)));
        }

        /// <summary>Taps the date field with this hint and picks the date in the date picker it opens; returns the date it opened on.</summary>
        protected static DateTime PickDate(string hint, DateTime date)
        {
            Field(hint).PerformClick();
            DatePickerDialog picker = null;
            WaitFor(() => (picker = Device.Dialogs.OfType<DatePickerDialog>().LastOrDefault(shown => shown.IsShowing)) != null, "the date picker");
            // DatePicker months count from 0, so Month 0 with day 15 reads as 15 January.
            var opened = new DateTime(picker.DatePicker.Year, picker.DatePicker.Month + 1, picker.DatePicker.DayOfMonth);
            // The reverse shift: 15 Jan 2027 goes to UpdateDate as (2027, 0, 15).
            OnMainThread(() => picker.UpdateDate(date.Year, date.Month - 1, date.Day));
            picker.GetButton((int)DialogButtonType.Positive).PerformClick();
            return opened;
        }

        /// <summary>Presses the keyboard's action key (Done, Search...) in the shown field with this hint.</summary>
        protected static void PressKeyboardAction(string hint)
        {
            var field = Field(hint);
            OnMainThread(() => field.OnEditorAction(Android.Views.InputMethods.ImeAction.Done));
        }

        /// <summary>Picks the item in the shown spinner that lists it, as the user picks a row of its drop-down.</summary>
        protected static void PickFromSpinner(string item)
        {
            var spinner = Find<Spinner>(view => SpinnerItems(view).Contains(item), $"a spinner listing \"{item}\"");
            // The selection index is the item's position in the adapter as read by SpinnerItems.
            OnMainThread(() => spinner.SetSelection(SpinnerItems(spinner).IndexOf(item)));
        }

        /// <summary>The items a spinner lists, read on the main thread.</summary>
        protected static List<string> SpinnerItems(Spinner spinner)
        {
            // A spinner without an adapter lists nothing, so it never matches in PickFromSpinner.
            return OnMainThread(() => Enumerable.Range(0, spinner.Adapter?.Count ?? 0).Select(i => spinner.Adapter.GetItem(i).ToString()).ToList());
        }
    }
}
