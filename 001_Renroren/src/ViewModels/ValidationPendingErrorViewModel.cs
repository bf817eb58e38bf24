/*
 * Shows a validation-pending message from a five-string tuple passed at navigation. The tuple
 * holds a heading, a thank-you line, a call-to-validate line, a call-us line and a local number,
 * and each is stored in a change-notifying property for the view.
 */
using System;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using Xamarin.Essentials;

namespace Renroren.ViewModels
{
    public class ValidationPendingErrorViewModel : BaseViewModel<Tuple<string, string, string, string, string>>
    {
        public ValidationPendingErrorViewModel(IMvxLogProvider logProvider, IUserSettings userSettings, IEventLogger eventLogger, IAuthenticationManager authenticationManager, IMvxNavigationService navigationService) : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
        }

        private string _thanksForRegisterMessage;
        public string ThanksForRegisterMessage
        {
            get => _thanksForRegisterMessage;
            set
            {
                SetProperty(ref _thanksForRegisterMessage, value);
            }
        }

        private string _callToValidateMessage;
        public string CallToValidateMessage
        {
            get => _callToValidateMessage;
            set
            {
                SetProperty(ref _callToValidateMessage, value);
            }
        }

        private string _localNumberMessage;
        public string LocalNumberMessage
        {
            get => _localNumberMessage;
            set
            {
                SetProperty(ref _localNumberMessage, value);
            }
        }

        private string _callUsMessage;
        public string CallUsMessage
        {
            get => _callUsMessage;
            set
            {
                SetProperty(ref _callUsMessage, value);
            }
        }

        /// <summary>
        /// Position matters: Item4 goes to CallUsMessage and Item5 to LocalNumberMessage, the
        /// reverse of the order in which those properties are declared, so callers must build the
        /// tuple in the mapped order. A null tuple throws, while a null item just leaves its
        /// property null.
        /// </summary>
        public override void Prepare(Tuple<string, string, string, string, string> parameter)
        {
            Heading = parameter.Item1;
            ThanksForRegisterMessage = parameter.Item2;
            CallToValidateMessage = parameter.Item3;
            CallUsMessage = parameter.Item4;
            LocalNumberMessage = parameter.Item5;
        }

        public override string AnalyticsPageTitle => "";
    }
}
