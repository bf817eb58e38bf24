/*
 * Bootstraps the MvvmCross app by filling the IoC container with services, managers, user settings
 * and HTTP and shared-context helpers. It then picks the first screen by whether a refresh token
 * is stored.
 */
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.ViewModels;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.ViewModels;

namespace Renroren
{
    public class App : MvxApplication
    {
        public override void Initialize()
        {
            base.Initialize();
            // Every creatable type whose name ends in Service or Manager is registered against its
            // interfaces and built only when first resolved.
            CreatableTypes().EndingWith("Service").AsInterfaces().RegisterAsLazySingleton();
            CreatableTypes().EndingWith("Manager").AsInterfaces().RegisterAsLazySingleton();

            Mvx.IoCProvider.ConstructAndRegisterSingleton<IUserSettings, UserSettings>();
            Mvx.IoCProvider.RegisterSingleton<IModernHttpClient>(() => new Helpers.ModernHttpClient());

            // Resolving here only works because UserSettings was registered on the line above.
            var settings = Mvx.IoCProvider.Resolve<IUserSettings>();
            Mvx.IoCProvider.RegisterSingleton<ISharedContextHelper>(() => new SharedContextHelper());

            // A non-empty stored refresh token goes straight to global navigation; a null or empty
            // one falls back to the start screen.
            if (!string.IsNullOrEmpty(settings.RefreshTokenSecure))
            {
                RegisterAppStart<GlobalNavigationViewModel>();
            }
            else
            {
                RegisterAppStart<StartViewModel>();
            }

        }
    }
}
