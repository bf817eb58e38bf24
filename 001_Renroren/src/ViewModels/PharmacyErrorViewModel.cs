/*
 * Shows a pharmacy error screen built from a six-string tuple: a heading and five text lines for
 * the view to bind. Prepare must receive the tuple before display, and it copies each item into
 * its own change-notifying property in a fixed order.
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
    public class PharmacyErrorViewModel : BaseViewModel<Tuple<string, string, string, string, string, string>>
    {
        private readonly IMvxNavigationService _navigationService;
        public PharmacyErrorViewModel(IMvxLogProvider logProvider, IUserSettings userSettings, IEventLogger eventLogger, IAuthenticationManager authenticationManager, IMvxNavigationService navigationService) : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            _navigationService = navigationService;
        }

        /// <summary>
        /// The five message properties only store text and raise change notifications. The meaning
        /// of each comes from the tuple position Prepare assigns to it.
        /// </summary>
        private string _tryAgainLaterMessage;
        public string TryAgainLaterMessage
        {
            get => _tryAgainLaterMessage;
            set
            {
                SetProperty(ref _tryAgainLaterMessage, value);
            }
        }

        private string _callUsLaterMessage;
        public string CallUsLaterMessage
        {
            get => _callUsLaterMessage;
            set
            {
                SetProperty(ref _callUsLaterMessage, value);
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

        private string _internationalNumberMessage;
        public string InternationalNumberMessage
        {
            get => _internationalNumberMessage;
            set
            {
                SetProperty(ref _internationalNumberMessage, value);
            }
        }
        private string _outsideSAMessage;
        public string OutsideSAMessage
        {
            get => _outsideSAMessage;
            set
            {
                SetProperty(ref _outsideSAMessage, value);
            }
        }

        /// <summary>
        /// Item1 to Item6 map in order to Heading, try-again text, call-us text, local number,
        /// international number and outside-SA text. With the tuple built by
        /// MedicalAidDetailsViewModel, the last three receive its first, second and third number
        /// entries. A null tuple throws.
        /// </summary>
        public override void Prepare(Tuple<string, string, string, string, string, string> parameter)
        {
            Heading = parameter.Item1;
            TryAgainLaterMessage = parameter.Item2;
            CallUsLaterMessage = parameter.Item3;
            LocalNumberMessage = parameter.Item4;
            InternationalNumberMessage = parameter.Item5;
            OutsideSAMessage = parameter.Item6;
        }

        public override string AnalyticsPageTitle => "";

    }
}
