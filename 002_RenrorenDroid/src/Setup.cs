/*
 * MvvmCross setup for the Android app. It registers platform helpers as singletons before the rest
 * of setup runs. Once the presenter exists, it installs handlers that turn view-model presentation
 * hints into Android actions: opening a map, opening the app's system settings page, or back
 * navigation. Each handler returns a completed task, with true meaning the hint was handled. It
 * also registers custom binding targets, including the "Frame" target used by TutorialOverlayView.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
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
using MvvmCross.Platforms.Android;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using Renroren.PresentationHints;

namespace Renroren.Droid
{
    public class Setup : MvxAppCompatSetup<App>
    {
        protected override void InitializeFirstChance()
        {
            base.InitializeFirstChance();

            // Each interface gets one shared instance built by its factory, so later resolves
            // return that same helper.
            Mvx.IoCProvider.RegisterSingleton<IEventLogger>(() => new Helpers.EventLogger());
            Mvx.IoCProvider.RegisterSingleton<ISecureStorage>(() => new Helpers.KeyVaultStorage());
            Mvx.IoCProvider.RegisterSingleton<IFileStorage>(() => new Helpers.FileStorage());
        }

        protected override void InitializeLastChance()
        {
            base.InitializeLastChance();

            var presenter = Mvx.IoCProvider.Resolve<IMvxViewPresenter>();
            presenter.AddPresentationHintHandler<MapPresentationHint>(hint =>
            {
                // The invariant culture keeps '.' as the decimal separator, and the format gives
                // one to six decimals. For example, 51.5 gives "51.5", 2 gives "2.0" and
                // 12.3456789 gives "12.345679", so a map URI is geo:51.5,2.0?q= followed by the
                // escaped "51.5,2.0(Label)".
                var latitude = hint.GeoPoint.Latitude.ToString("0.0#####", CultureInfo.InvariantCulture);
                var longitude = hint.GeoPoint.Longitude.ToString("0.0#####", CultureInfo.InvariantCulture);
                var geo = $"{latitude},{longitude}({hint.Label})";
                return StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse($"geo:{latitude},{longitude}?q={System.Uri.EscapeDataString(geo)}")));
            });
            presenter.AddPresentationHintHandler<SettingsPresentationHint>(hint => StartActivity(new Intent(
                Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + Application.Context.PackageName))));
            presenter.AddPresentationHintHandler<BackPresentationHint>(hint =>
            {
                // The back hint acts on whichever activity is currently on top.
                var activity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
                switch (hint.BackNavigation)
                {
                    case BackNavigation.Back:
                        activity.OnBackPressed();
                        return Task.FromResult(true);
                    case BackNavigation.CloseProcess:
                        activity.Finish();
                        return Task.FromResult(true);
                    case BackNavigation.BackToManageScripts:
                        // ClearTop finishes activities above an existing YourScriptsView instead
                        // of stacking a new copy on top.
                        return StartActivity(new Intent(activity, typeof(Views.YourScriptsView)).AddFlags(ActivityFlags.ClearTop));
                    default:
                        // Returning false reports any other BackNavigation value as unhandled.
                        return Task.FromResult(false);
                }
            });
        }

        /// <summary>
        /// Starts the intent from the current top activity rather than the application context, so
        /// the launch comes from an activity.
        /// </summary>
        private static Task<bool> StartActivity(Intent intent)
        {
            Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity.StartActivity(intent);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Adds the MvxRecyclerView assembly to the view assemblies, so its views can be used by
        /// name in layouts.
        /// </summary>
        protected override IEnumerable<Assembly> AndroidViewAssemblies => new List<Assembly>(base.AndroidViewAssemblies)
        {
            typeof(MvxRecyclerView).Assembly
        };

        protected override void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
            // Each name registered here becomes a binding target on the given view type, for
            // example For("Frame") on any View.
            registry.RegisterCustomBindingFactory<TextInputLayout>("Error", layout => new TextInputLayoutErrorBinding(layout));
            registry.RegisterCustomBindingFactory<EditText>("ImeAction", view => new EditTextImeActionBinding(view));
            registry.RegisterCustomBindingFactory<Controls.RenrorenTextView>("StyledText", view => new StyledTextTargetBinding(view));
            registry.RegisterCustomBindingFactory<View>("LayoutChange", view => new LayoutChangeCoordinatesTargetBinding(view));
            registry.RegisterCustomBindingFactory<View>("Frame", view => new ViewFrameConvertingTargetBindingLeft(view));

            base.FillTargetFactories(registry);
        }
    }
}
