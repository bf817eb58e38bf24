/*
 * Backs a settings screen whose two toggles write straight through to the injected IUserSettings
 * store, so the store sees a change as soon as the view sets the property. Start reloads both
 * toggles from that store, and Prepare ignores its parameter.
 */
using MvvmCross.Logging;
using MvvmCross.Navigation;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;

namespace Renroren.ViewModels
{
    public class SettingsViewModel : BaseViewModel<object>
    {
        public SettingsViewModel(
                    IMvxLogProvider logProvider,
                    IUserSettings userSettings,
                    IEventLogger eventLogger,
                    IAuthenticationManager authenticationManager,
                    IMvxNavigationService navigationService)
                    : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            Heading = "Settings";
        }

        public override string AnalyticsPageTitle => "Settings";

        private bool _allowShake;
        public bool AllowShake
        {
            get { return _allowShake; }
            set
            {
                // SetProperty returns true only when the value actually changed, so the store is
                // written only on a real change, including when Start copies a different stored
                // value into the field.
                if (SetProperty(ref _allowShake, value))
                {
                    _userSettings.AllowShakeForClubCard = _allowShake;
                }
            }
        }

        private string _userLoginId;
        public string UserLoginId
        {
            get { return _userSettings.Username; }
        }

        /// <summary>
        /// There is no backing field, so reads and writes go directly to the settings store and
        /// this property raises no change notification of its own.
        /// </summary>
        public bool EnableBiometricLogin
        {
            get { return _userSettings.EnableBiometricLoginForUser; }
            set { _userSettings.EnableBiometricLoginForUser = value; }
        }

        public override void Start()
        {
            base.Start();

            // Assigning through the property rather than the field raises the change notification,
            // so a bound toggle shows the stored value.
            AllowShake = _userSettings.AllowShakeForClubCard;

            EnableBiometricLogin = _userSettings.EnableBiometricLoginForUser;
        }

        public override void Prepare(object parameter)
        {
            
        }
    }
}
