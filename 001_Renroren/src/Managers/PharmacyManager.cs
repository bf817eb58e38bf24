/*
 * Wraps the pharmacy service for the signed-in user. Each operation runs the connectivity check,
 * gets an access token, throws NotLoggedInException when the token is null, and then forwards the
 * request with that token. Patient details and script history are read through the Akavache
 * LocalMachine cache with a one-hour expiry. Registering or updating a patient or dependant evicts
 * the cached patient details after a "Success" response, so the next GetPatientDetailsAsync call
 * fetches fresh data. GetRegistrationStatus turns a patient-details response into a registration
 * status, and GetPatientDetailsAsync uses that status to decide whether to keep its cached entry.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using Renroren.Enumerations;
using Renroren.Exceptions;
using Renroren.Helpers;
using Renroren.Models.MedicalAid;
using Renroren.Models.Pharmacy;
using Renroren.Services;

namespace Renroren.Managers
{
    public class PharmacyManager : BaseManager, IPharmacyManager
    {
        private readonly IPharmacyService _pharmacyService;
        /// <summary>
        /// Key shared by every patient-details invalidation. GetPatientDetailsAsync builds the same
        /// string inline, so both spellings must stay identical or the evictions will miss the
        /// stored entry.
        /// </summary>
        private readonly string _patientCacheKey = CacheKey.PatientDetails.ToString();

        public PharmacyManager(IPharmacyService pharmacyService, IUserSettings userSettings) : base(userSettings)
        {
            _pharmacyService = pharmacyService;
        }

        public async Task<RegisterPatientResponse> RegisterPatientAsync(RegisterPatientRequest patient)
        {
            // The connectivity check runs before any token work, so an offline call ends here.
            CheckThrowNotConnectedException();

            var accessToken = await GetAccessTokenAsync(false).ConfigureAwait(false);

            if (accessToken == null) throw new NotLoggedInException();

            var response = await _pharmacyService.RegisterPatientAsync(accessToken, patient).ConfigureAwait(false);

            // Only an exact "Success" code evicts the cache. A null response skips the eviction
            // through ?. and is returned to the caller unchanged.
            if (response?.Code == "Success")
                await BlobCache.LocalMachine.InvalidateObject<PatientDetailsResponse>(_patientCacheKey);

            return response;
        }

        public async Task<RegisterPatientResponse> UpdatePatientAsync(RegisterPatientRequest patient)
        {
            CheckThrowNotConnectedException();

            var accessToken = await GetAccessTokenAsync(false).ConfigureAwait(false);

            if (accessToken == null) throw new NotLoggedInException();

            var response = await _pharmacyService.UpdatePatientAsync(accessToken, patient).ConfigureAwait(false);

            // The update path evicts the same key as registration, so a changed patient is never
            // served from the old cache entry.
            if (response?.Code == "Success")
                await BlobCache.LocalMachine.InvalidateObject<PatientDetailsResponse>(_patientCacheKey);

            return response;
        }

        public async Task<RegisterPatientResponse> RegisterDependantAsync(RegisterDependantRequest dependant)
        {
            CheckThrowNotConnectedException();

            var accessToken = await GetAccessTokenAsync(false).ConfigureAwait(false);

            if (accessToken == null) throw new NotLoggedInException();

            var response = await _pharmacyService.RegisterDependantAsync(accessToken, dependant).ConfigureAwait(false);

            // A dependant lives under the patient-details entry, so adding one evicts that same
            // key.
            if (response?.Code == "Success")
                await BlobCache.LocalMachine.InvalidateObject<PatientDetailsResponse>(_patientCacheKey);

            return response;
        }

        public async Task<RegisterPatientResponse> UpdateDependantAsync(UpdateDependantRequest dependant)
        {
            CheckThrowNotConnectedException();

            var accessToken = await GetAccessTokenAsync(false).ConfigureAwait(false);

            if (accessToken == null) throw new NotLoggedInException();

            var response = await _pharmacyService.UpdateDependantAsync(accessToken, dependant).ConfigureAwait(false);

            if (response?.Code == "Success")
                await BlobCache.LocalMachine.InvalidateObject<PatientDetailsResponse>(_patientCacheKey);

            return response;
        }

        public async Task<PatientDetailsResponse> GetPatientDetailsAsync()
        {
            // Returns the cached value while it is unexpired. Otherwise it calls
            // GetPatientDetailsCoreAsync and stores the result until one hour from now. Errors
            // thrown in that fetch surface here when awaited.
            var response = await BlobCache.LocalMachine.GetOrFetchObject(CacheKey.PatientDetails.ToString(), GetPatientDetailsCoreAsync, DateTimeOffset.Now.AddHours(1));

            // An Unknown result would otherwise be served for the whole hour, so it is evicted and
            // the next call fetches again. This call still returns it. For example, a response
            // with code "13" is returned once, and the following call refetches.
            if (GetRegistrationStatus(response) == PharmacyRegistrationStatus.Unknown)
                await BlobCache.LocalMachine.InvalidateObject<PatientDetailsResponse>(_patientCacheKey);

            return response;
        }

        /// <summary>
        /// Fetch delegate for the cache. It runs only on a miss or after expiry, so the
        /// connectivity and login checks happen only then.
        /// </summary>
        private async Task<PatientDetailsResponse> GetPatientDetailsCoreAsync()
        {
            CheckThrowNotConnectedException();

            var accessToken = await GetAccessTokenAsync(false).ConfigureAwait(false);

            if (accessToken == null) throw new NotLoggedInException();

            return await _pharmacyService.GetPatientDetailsAsync(accessToken).ConfigureAwait(false);
        }

        public async Task<ScriptHistoryResponse> GetScriptHistoryAsync()
        {
            var response = await BlobCache.LocalMachine.GetOrFetchObject(CacheKey.ScriptHistory.ToString(), GetScriptHistoryCoreAsync, DateTimeOffset.Now.AddHours(1));

            // A null fetch result is evicted so that it is not replayed from the cache for the
            // next hour.
            if (response == null)
                await BlobCache.LocalMachine.InvalidateObject<ScriptHistoryResponse>(CacheKey.ScriptHistory.ToString());

            return response;
        }

        private async Task<ScriptHistoryResponse> GetScriptHistoryCoreAsync()
        {
            CheckThrowNotConnectedException();

            var accessToken = await GetAccessTokenAsync(false).ConfigureAwait(false);

            if (accessToken == null) throw new NotLoggedInException();

            return await _pharmacyService.GetScriptHistoryAsync(accessToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Submissions are neither cached nor used to evict cached data.
        /// </summary>
        public async Task<RPSResponse> SubmitRPSRequestAsync(RPSRequest rpsRequest)
        {
            CheckThrowNotConnectedException();

            var accessToken = await GetAccessTokenAsync(false).ConfigureAwait(false);

            if (accessToken == null) throw new NotLoggedInException();

            return await _pharmacyService.SubmitRPSRequestAsync(accessToken, rpsRequest).ConfigureAwait(false);
        }

        public async Task<SubmitScriptResponse> SubmitScriptAsync(SubmitScriptRequest request)
        {
            CheckThrowNotConnectedException();

            var accessToken = await GetAccessTokenAsync(false).ConfigureAwait(false);

            if (accessToken == null) throw new NotLoggedInException();

            return await _pharmacyService.SubmitScriptAsync(accessToken, request).ConfigureAwait(false);
        }

        public async Task<MedicalAidResponse> SubmitMedicalAidAsync(MedicalAidRequest request)
        {
            CheckThrowNotConnectedException();

            var accessToken = await GetAccessTokenAsync(false).ConfigureAwait(false);

            if (accessToken == null) throw new NotLoggedInException();

            return await _pharmacyService.SubmitMedicalAidAsync(accessToken, request).ConfigureAwait(false);
        }

        /// <summary>
        /// Uses the same request type as SubmitScriptAsync but calls a different service method.
        /// </summary>
        public async Task<SubmitScriptResponse> RequestRepeatAsync(SubmitScriptRequest request)
        {
            CheckThrowNotConnectedException();

            var accessToken = await GetAccessTokenAsync(false).ConfigureAwait(false);

            if (accessToken == null) throw new NotLoggedInException();

            return await _pharmacyService.RequestRepeatAsync(accessToken, request).ConfigureAwait(false);
        }

        /// <summary>
        /// Result codes are checked before the patient record, so a code always overrides it. For
        /// example, code "11" with a validated patient still gives RegisteredButNotValidated.
        /// </summary>
        public PharmacyRegistrationStatus GetRegistrationStatus(PatientDetailsResponse response)
        {
            // A null response maps to Unknown, which makes GetPatientDetailsAsync evict its cache
            // entry.
            if (response == null) return PharmacyRegistrationStatus.Unknown;

            switch (response.Result?.Code)
            {
                case "13":
                case "14":
                    return PharmacyRegistrationStatus.Unknown;
                case "10":
                    return PharmacyRegistrationStatus.NotRegistered;
                case "11":
                    return PharmacyRegistrationStatus.RegisteredButNotValidated;
            }

            // Reached for a null Result or for any code other than 10, 11, 13 or 14. The status
            // then depends only on whether a patient is present and on its IsValidated flag.
            if (response.Patient != null)
            {
                if (!response.Patient.IsValidated)
                    return PharmacyRegistrationStatus.RegisteredButNotValidated;

                return PharmacyRegistrationStatus.RegisteredAndValidated;
            }

            // Neither a known code nor a patient record is present, so the status cannot be
            // determined.
            return PharmacyRegistrationStatus.Unknown;
        }
    }
}
