/*
 * Stores the contact-us and authentication services given to the constructor and passes the user
 * settings on to the base manager, which keeps them as its shared state.
 */
using Renroren.Helpers;
using Renroren.Services;

namespace Renroren.Managers
{
    public class ContactUsManager : BaseManager, IContactUsManager
    {
        private readonly IContactUsService contactUsService;
        private readonly IAuthenticationService authenticationService;

        /// <summary>
        /// Nothing here checks the arguments, so each service is kept exactly as the caller
        /// supplies it.
        /// </summary>
        public ContactUsManager(IContactUsService contactUsService, IAuthenticationService authenticationService,
            IUserSettings userSettings)
            : base(userSettings)
        {
            this.contactUsService = contactUsService;
            this.authenticationService = authenticationService;
        }
    }
}
