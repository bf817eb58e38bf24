/*
 * Holds a contact-query endpoint and the injected REST transport, and exposes no methods of its
 * own.
 */
using Renroren.Interfaces;

namespace Renroren.Services
{
    public class ContactUsService : BaseService, IContactUsService
    {
        private const string ContactUsUrl = BaseServiceUrl + "/v2/renroren/contactUsQuery";

        private readonly IRestService restService;

        public ContactUsService(IRestService restService)
        {
            this.restService = restService;
        }
    }
}
