/*
 * Supplies the heading and message for a dialog shown when a permission is refused. It takes both
 * texts from a tuple passed through navigation and falls back to camera-access wording when either
 * item is null.
 */
namespace Renroren.ViewModels.AlertViewModel
{
    using System;
    using Renroren.Helpers;
    using Renroren.Interfaces;
    using Renroren.Managers;
    using MvvmCross.Logging;
    using MvvmCross.Navigation;

    public class DenyPermissionViewModel : BaseViewModel<Tuple<string, string>>
    {
        public DenyPermissionViewModel(IMvxLogProvider logProvider, IUserSettings userSettings, IEventLogger eventLogger, IAuthenticationManager authenticationManager, IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
        }

        public override string AnalyticsPageTitle => "Deny Permission Message Dialog";

        private string _message;
        public string Message
        {
            get
            {
                return _message;
            }

            set
            {
                // SetProperty stores the value and raises PropertyChanged only when it differs, so
                // the bound view refreshes on real changes.
                SetProperty(ref _message, value);
            }
        }

        public override void Prepare(Tuple<string, string> parameter)
        {
            // The parameter itself must be non-null, and only its items may be null.
            this.Heading = parameter.Item1 ?? "Access to your camera is required";
            this.Message = parameter.Item2 ?? "Allow  \"Renroren\" to access your camera in order to take a photo of your script.";
        }
    }
}
