/*
 * Drives a tutorial screen whose heading is personalised from the stored first name when Start
 * runs, and Prepare takes no data.
 */
namespace Renroren.ViewModels.AppOnlyPromo
{
    using Renroren.Helpers;
    using Renroren.Interfaces;
    using Renroren.Managers;
    using MvvmCross.Logging;
    using MvvmCross.Navigation;
    using Newtonsoft.Json;

    public class AppOnlyPromoTutorialViewModel : BaseViewModel<object>
    {
        public AppOnlyPromoTutorialViewModel(IMvxLogProvider logProvider, IUserSettings userSettings, IEventLogger eventLogger, IAuthenticationManager authenticationManager, IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
        }

        public override string AnalyticsPageTitle => "My ClubCard deal Tutorial";

        public override void Start()
        {
            base.Start();
            this.SetTitleForHeader();
        }

        public override void Prepare(object parameter)
        {
        }

        /// <summary>
        /// A first name of up to nine characters gives "&lt;name&gt;'s Deals!", so a six-letter
        /// name yields a 15-character heading. A name of ten or more characters, or a null or empty
        /// one, falls back to the generic heading, which keeps the heading short.
        /// </summary>
        private void SetTitleForHeader()
        {
            if (!string.IsNullOrEmpty(this._userSettings.FirstName))
            {
                if (this._userSettings.FirstName.Length > 9)
                {
                    this.Heading = "My ClubCard deals";
                }
                else
                {
                    this.Heading = this._userSettings.FirstName + "'s Deals!";
                }
            }
            else
            {
                this.Heading = "My ClubCard deals";
            }
        }
    }
}
