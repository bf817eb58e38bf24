/*
 * Shows an error dialog whose heading and message come from a two-string tuple passed at
 * navigation. Either part that is null is replaced by fixed fallback text.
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
    public class ErrorViewModel : BaseViewModel<Tuple<string, string>>
    {
        public ErrorViewModel(IMvxLogProvider logProvider, IUserSettings userSettings, IEventLogger eventLogger, IAuthenticationManager authenticationManager, IMvxNavigationService navigationService) : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
        }

        private string _message;
        public override string AnalyticsPageTitle => "Error Message Dialog";

        public string Message
        {
            get => _message; 
            set
            {
                SetProperty(ref _message, value); 
            }
        }
        /// <summary>
        /// Item1 is the heading and Item2 the message. A null item falls back to its default text,
        /// but a null tuple is not checked and throws here.
        /// </summary>
        public override void Prepare(Tuple<string, string> parameter)
        {
            Heading = parameter.Item1 ?? "Error";
            Message = parameter.Item2 ?? "Please try again later \nor call us on \n\n0860 000 001 \n\n+27 21 000 0000 (outside SA)";
        }
    }
}
