/*
 * View model for the BabyClub add-child screen: it fixes the heading in the constructor and
 * exposes one navigation command that is built on first use.
 */
namespace Renroren.ViewModels.BabyClub
{
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Reactive.Threading;
    using System.Reactive.Threading.Tasks;
    using Renroren.Helpers;
    using Renroren.Interfaces;
    using Renroren.Managers;
    using Renroren.Models;
    using Renroren.Validators;
    using MvvmCross.Commands;
    using MvvmCross.Logging;
    using MvvmCross.Navigation;
    using MvvmCross.Plugin.Messenger;

    public class AddingChildAsParentViewModel : BaseViewModel<object>
    {
        private readonly IMvxNavigationService _navigationService;
        /// <summary>
        /// Null until AddChildAsParentCommand is first read, after which the getter creates the
        /// command and keeps returning that same instance to later bindings.
        /// </summary>
        private IMvxCommand addChildAsParentCommand;

        public AddingChildAsParentViewModel(IMvxLogProvider logProvider, IAuthenticationManager authenticationManager, IUserSettings userSettings, IPharmacyManager pharmacyManager, IMvxMessenger messenger, IEventLogger eventLogger, IWishListManager wishListManager, IPushNotificationManager pushNotificationManager, IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            _navigationService = navigationService;
            // The heading is set at construction, so it is in place before Prepare or Start run.
            this.Heading = "BabyClub";
        }

        public IMvxCommand AddChildAsParentCommand
        {
            get
            {
                return this.addChildAsParentCommand
                    ?? (this.addChildAsParentCommand = new MvxCommand(() => _navigationService.Navigate<AddingChildAsParentViewModel>()));
            }
        }

        public override string AnalyticsPageTitle => "BabyClub";

        public override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// The navigation parameter is ignored.
        /// </summary>
        public override void Prepare(object parameter)
        {
        }
    }
}
