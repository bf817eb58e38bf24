/*
 * Opens the app's screens under test. One test checks that the rewards link on home selects the
 * second tab; the other walks every activity and fragment that has a view model. EachScreenOpens
 * takes the types from ViewTypes, navigates to each view model through Open, which builds any
 * parameter with Minimal, and then uses Views to find the view bound to that exact instance.
 * Fragments already seen inside an opened screen, including pager pages reached by TurnPages, are
 * not opened on their own, and all problems are reported together in one assertion.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Widget;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Renroren.Droid;
using Renroren.Droid.Views;
using Renroren.Models.Pharmacy;
using Renroren.Models.ShoppingLists;
using Renroren.ViewModels;
using Xunit;
using Fragment = Android.Support.V4.App.Fragment;

namespace Renroren.Tests
{
    public class ScreensTests : AppTest
    {
        [Fact]
        public void MyClubCardRewardsOnHomeSelectsTheClubCardTab()
        {
            SignIn();
            Shown<HomeViewModel>();

            Click("My ClubCard Rewards");

            Shown<MyClubCardRewardsViewModel>();
            // Tab positions count from zero, so 1 is the second tab.
            Assert.Equal(1, Device.CurrentActivity.FindViewById<TabLayout>(Resource.Id.tabs).SelectedTabPosition);
        }

        [Fact]
        public void EachScreenOpens()
        {
            SignIn();
            var navigation = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
            var failures = new List<string>();
            var seen = new HashSet<Type>();
            // Queues each activity created while not finishing, so Views can still find screens
            // that the device has since dropped.
            Action<Activity> started = activity =>
            {
                if (!activity.IsFinishing)
                {
                    _started.Enqueue(activity);
                }
            };
            Device.ActivityCreated += started;
            // A fragment already shown in its host (a pager's page) is not navigated to on its own.
            foreach (var viewType in ViewTypes().Where(t => !(typeof(Fragment).IsAssignableFrom(t) && seen.Contains(t))))
            {
                var viewModelType = MvxAndroidViewsContainer.GetViewModelType(viewType);
                // Taking the count first means only the view ids missed while this screen opened
                // are reported against it.
                var missedBefore = Device.MissedViewIds.Count;
                try
                {
                    // Navigation runs on the main thread, and the test thread blocks until its
                    // Task says whether the view model was shown.
                    var shown = OnMainThread(() => Open(navigation, viewModelType)).GetAwaiter().GetResult();
                    // The latest view model of that type is the one this navigation created, and
                    // the view must be bound to that same instance, not merely to the same type.
                    var viewModel = Navigated.Last(vm => vm.GetType() == viewModelType);
                    var view = Views().FirstOrDefault(v => ReferenceEquals(v.ViewModel, viewModel));
                    // Fails when navigation returns false, when no view holds the view model, or
                    // when a different view type holds it.
                    if (!shown || view?.GetType() != viewType)
                    {
                        failures.Add(viewType.Name + ": not on screen (" + view?.GetType().Name + ")");
                        continue;
                    }

                    // Records every view now on the device so that hosted fragments are skipped
                    // later in the loop.
                    seen.UnionWith(Views().Select(v => v.GetType()));
                    // A fragment's pagers live in its host activity's window, so the page search
                    // starts from there.
                    var activity = view as Activity ?? ((Fragment)view).Activity;
                    OnMainThread(() => TurnPages(activity.Window.DecorView, () => seen.UnionWith(Views().Select(v => v.GetType()))));
                }
                catch (Exception ex)
                {
                    // Reports the innermost exception with the first stack line from the app's
                    // Droid code.
                    var cause = ex.GetBaseException();
                    failures.Add(viewType.Name + ": " + cause.GetType().Name + " " + cause.Message + " "
                        + cause.StackTrace?.Split('\n').FirstOrDefault(l => l.Contains("Renroren.Droid")));
                }

                var missed = Device.MissedViewIds.Skip(missedBefore).Select(IdName).Distinct().ToList();
                if (missed.Count > 0)
                {
                    failures.Add(viewType.Name + ": no view for " + string.Join(", ", missed));
                }
            }

            // Detached before the assertion so the handler does not stay attached after a failing
            // test.
            Device.ActivityCreated -= started;
            Assert.True(failures.Count == 0, string.Join("\n", failures));
        }

        // Every activity and fragment of the app that shows a view model: activities first, then the fragments
        // (each opens in its host activity).
        private static IEnumerable<Type> ViewTypes()
        {
            // Ordering by a bool puts false first, so activities run before fragments and fill
            // seen before any fragment is reached; ordering by full name then gives a steady
            // order.
            return typeof(Resource).Assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && typeof(IMvxView).IsAssignableFrom(t)
                    && (typeof(Activity).IsAssignableFrom(t) || typeof(Fragment).IsAssignableFrom(t))
                    && MvxAndroidViewsContainer.GetViewModelType(t) != null)
                .OrderBy(t => typeof(Fragment).IsAssignableFrom(t))
                .ThenBy(t => t.FullName);
        }

        // Navigates as the program does (the caller runs it on the main thread): with a minimal value of the parameter its Prepare takes, if any.
        private static Task<bool> Open(IMvxNavigationService navigation, Type viewModelType)
        {
            // Looks for IMvxViewModel<T> with T other than object; a view model with none is
            // navigated without a parameter.
            var parameterType = viewModelType.GetInterfaces()
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IMvxViewModel<>))
                .Select(i => i.GetGenericArguments()[0])
                .FirstOrDefault(t => t != typeof(object));
            if (parameterType == null)
            {
                return navigation.Navigate(viewModelType);
            }

            // Closes the Navigate overload that has two type arguments over the view model and
            // parameter types, then calls it with the parameter, a null presentation bundle and no
            // cancellation.
            var navigate = typeof(IMvxNavigationService).GetMethods()
                .Single(m => m.Name == "Navigate" && m.GetGenericArguments().Length == 2)
                .MakeGenericMethod(viewModelType, parameterType);
            return (Task<bool>)navigate.Invoke(navigation, new[] { Minimal(parameterType), null, default(CancellationToken) });
        }

        /// <summary>
        /// Value types get their default, and each tuple item is built the same way, so
        /// Tuple&lt;int, string&gt; becomes (0, null). Other classes use the first constructor
        /// whose parameters are all optional, with their default values. Strings and classes with
        /// no such constructor get null.
        /// </summary>
        private static object Minimal(Type type)
        {
            if (type == typeof(ScriptsSubmittedNavigationModel))
            {
                return new ScriptsSubmittedNavigationModel { ReferenceNumbersList = "[]", ErrorReferenceNumbersList = "[]" };
            }

            if (type == typeof(ShoppingListNavigationViewModel))
            {
                return new ShoppingListNavigationViewModel { ProductsList = "[]" };
            }

            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }

            if (type.FullName.StartsWith("System.Tuple`", StringComparison.Ordinal))
            {
                return Activator.CreateInstance(type, type.GetGenericArguments().Select(Minimal).ToArray());
            }

            var constructor = type.GetConstructors().FirstOrDefault(c => c.GetParameters().All(p => p.IsOptional));
            return type == typeof(string) || constructor == null ? null
                : constructor.Invoke(constructor.GetParameters().Select(p => p.DefaultValue).ToArray());
        }

        // Swipes every pager in the tree through its pages, so that each page's fragment is created.
        private static void TurnPages(Android.Views.View view, Action onPage)
        {
            // Each page is made current in turn, with onPage after each, so the pager is left on
            // its last page.
            if (view is ViewPager pager && pager.Adapter != null)
            {
                for (var page = 0; page < pager.Adapter.Count; page++)
                {
                    pager.CurrentItem = page;
                    onPage();
                }
            }

            // Children are searched after the pager's own pages, so nested pagers are reached
            // depth first.
            if (view is Android.Views.ViewGroup group)
            {
                for (var i = 0; i < group.ChildCount; i++)
                {
                    TurnPages(group.GetChildAt(i), onPage);
                }
            }
        }

        private static string IdName(int id)
        {
            // Does a linear search of the Resource.Id fields; an id with no field is shown as its
            // number.
            return typeof(Resource.Id).GetFields().FirstOrDefault(f => (int)f.GetValue(null) == id)?.Name ?? id.ToString();
        }

        // Every activity started in the test that did not finish in its OnCreate: a no-history screen (e.g.
        // TransactionStatusView) is finished as soon as another starts, such as an error screen that an earlier
        // screen's load still opens.
        private readonly ConcurrentQueue<Activity> _started = new ConcurrentQueue<Activity>();

        // The views the device holds now and those it started: the activities and their fragments.
        private IEnumerable<IMvxView> Views()
        {
            // Union drops any activity that is both still on the device and in the queue, so its
            // views are not taken twice.
            return Device.Activities.Union(_started).SelectMany(ViewsOf);
        }
    }
}
