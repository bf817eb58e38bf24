/*
 * Wraps the signed-in patient's pharmacy endpoints: registering and updating the patient and
 * dependants, reading patient details and script history, and submitting scripts, repeats, RPS
 * requests and medical aid. Each method builds an authorization header from the access token,
 * hands the request to IRestService as a JSON POST or a GET, and returns the deserialized answer
 * unchanged, with no checks of its own. Two URLs serve two purposes each: PatientUrl is posted to
 * for registration and read for details, and ScriptsUrl is posted to for new scripts and read for
 * history.
 */
using System.Threading.Tasks;
using Renroren.Interfaces;
using Renroren.Models.MedicalAid;
using Renroren.Models.Pharmacy;

namespace Renroren.Services
{
    public class PharmacyService : BaseService, IPharmacyService
    {
        /// <summary>
        /// A GET here returns the patient details, while a POST registers the patient; updates use
        /// their own path.
        /// </summary>
        private const string PatientUrl = BaseServiceUrl + "v2/renroren/users/current/patient";
        private const string UpdatePatientUrl = BaseServiceUrl + "v2/renroren/users/current/patient/update";
        private const string DependantsUrl = BaseServiceUrl + "v2/renroren/users/current/patient/dependants";
        private const string UpdateDependantUrl = BaseServiceUrl + "v2/renroren/users/current/patient/dependants/update";
        /// <summary>
        /// SubmitScriptAsync posts here and GetScriptHistoryAsync reads here, while repeats and RPS
        /// requests go to the subpaths below.
        /// </summary>
        private const string ScriptsUrl = BaseServiceUrl + "v2/renroren/users/current/patient/scripts";
        private const string RepeatsUrl = BaseServiceUrl + "v2/renroren/users/current/patient/scripts/repeats";
        private const string RpsUrl = BaseServiceUrl + "v2/renroren/users/current/patient/scripts/rps";
        private const string MedicalAidUrl = BaseServiceUrl + "v2/renroren/users/current/patient/medicalaid";

        private readonly IRestService _restService;

        public PharmacyService(IRestService restService)
        {
            _restService = restService;
        }

        /// <summary>
        /// Creates the patient record, and the response's Code and MarconiId are returned for the
        /// caller to inspect.
        /// </summary>
        public async Task<RegisterPatientResponse> RegisterPatientAsync(string accessToken, RegisterPatientRequest request)
        {
            var headers = GetAuthorizationHeader(accessToken);

            var response = await _restService.PostJsonAsync<RegisterPatientResponse, RegisterPatientRequest>(PatientUrl, request, headers).ConfigureAwait(false);

            return response;
        }

        /// <summary>
        /// Uses the same body and response type as registration but posts to the update path.
        /// </summary>
        public async Task<RegisterPatientResponse> UpdatePatientAsync(string accessToken, RegisterPatientRequest request)
        {
            var headers = GetAuthorizationHeader(accessToken);

            var response = await _restService.PostJsonAsync<RegisterPatientResponse, RegisterPatientRequest>(UpdatePatientUrl, request, headers).ConfigureAwait(false);

            return response;
        }

        /// <summary>
        /// The dependant is tied to its main patient by LinkedMarconiId in the body, not by
        /// anything in the URL.
        /// </summary>
        public async Task<RegisterPatientResponse> RegisterDependantAsync(string accessToken, RegisterDependantRequest request)
        {
            var headers = GetAuthorizationHeader(accessToken);

            var response = await _restService.PostJsonAsync<RegisterPatientResponse, RegisterDependantRequest>(DependantsUrl, request, headers).ConfigureAwait(false);

            return response;
        }

        /// <summary>
        /// The nested MarconiId selects which stored dependant the details replace.
        /// </summary>
        public async Task<RegisterPatientResponse> UpdateDependantAsync(string accessToken, UpdateDependantRequest request)
        {
            var headers = GetAuthorizationHeader(accessToken);

            var response = await _restService.PostJsonAsync<RegisterPatientResponse, UpdateDependantRequest>(UpdateDependantUrl, request, headers).ConfigureAwait(false);

            return response;
        }

        /// <summary>
        /// Reads with a GET from the same URL that RegisterPatientAsync posts to.
        /// </summary>
        public async Task<PatientDetailsResponse> GetPatientDetailsAsync(string accessToken)
        {
            var headers = GetAuthorizationHeader(accessToken);

            var response = await _restService.GetAsync<PatientDetailsResponse>(PatientUrl, null, headers).ConfigureAwait(false);

            return response;
        }

        public async Task<ScriptHistoryResponse> GetScriptHistoryAsync(string accessToken)
        {
            var headers = GetAuthorizationHeader(accessToken);

            var response = await _restService.GetAsync<ScriptHistoryResponse>(ScriptsUrl, null, headers).ConfigureAwait(false);

            return response;
        }

        /// <summary>
        /// RPS calls use their own request and response types, unlike scripts and repeats.
        /// </summary>
        public async Task<RPSResponse> SubmitRPSRequestAsync(string accessToken, RPSRequest request)
        {
            var headers = GetAuthorizationHeader(accessToken);

            var response = await _restService.PostJsonAsync<RPSResponse, RPSRequest>(RpsUrl, request, headers).ConfigureAwait(false);

            return response;
        }

        /// <summary>
        /// When the server answers with an error JSON object, RestService does not throw for this
        /// response type, because SubmitScriptResponse has an errors property. The error list
        /// therefore arrives on the returned object, and callers must check Code. The same applies
        /// to RequestRepeatAsync.
        /// </summary>
        public async Task<SubmitScriptResponse> SubmitScriptAsync(string accessToken, SubmitScriptRequest request)
        {
            var headers = GetAuthorizationHeader(accessToken);

            var response = await _restService.PostJsonAsync<SubmitScriptResponse, SubmitScriptRequest>(ScriptsUrl, request, headers).ConfigureAwait(false);

            return response;
        }

        public async Task<MedicalAidResponse> SubmitMedicalAidAsync(string accessToken, MedicalAidRequest request)
        {
            var headers = GetAuthorizationHeader(accessToken);

            var response = await _restService.PostJsonAsync<MedicalAidResponse, MedicalAidRequest>(MedicalAidUrl, request, headers).ConfigureAwait(false);

            return response;
        }

        /// <summary>
        /// Sends the same request type as SubmitScriptAsync but to the repeats path, so
        /// Prescription and ScriptLines are expected to be filled instead of images.
        /// </summary>
        public async Task<SubmitScriptResponse> RequestRepeatAsync(string accessToken, SubmitScriptRequest request)
        {
            var headers = GetAuthorizationHeader(accessToken);

            var response = await _restService.PostJsonAsync<SubmitScriptResponse, SubmitScriptRequest>(RepeatsUrl, request, headers).ConfigureAwait(false);

            return response;
        }
    }
}
