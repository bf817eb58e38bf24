/*
 * Pharmacy calls that each take an access token first. They cover patient and dependant
 * registration and update, patient details, script history, and RPS, script, medical aid and
 * repeat submissions. No registration-status method is declared here, unlike IPharmacyManager.
 */
using System.Threading.Tasks;
using Renroren.Models.Pharmacy;
using Renroren.Models.MedicalAid;

namespace Renroren.Services
{
    public interface IPharmacyService
    {
		Task<RegisterPatientResponse> RegisterPatientAsync(string accessToken, RegisterPatientRequest request);

		/// <summary>
		/// Update reuses RegisterPatientRequest, the registration request type.
		/// </summary>
		Task<RegisterPatientResponse> UpdatePatientAsync(string accessToken, RegisterPatientRequest request);

		Task<RegisterPatientResponse> RegisterDependantAsync(string accessToken, RegisterDependantRequest request);

		Task<RegisterPatientResponse> UpdateDependantAsync(string accessToken, UpdateDependantRequest request);

		/// <summary>
		/// Details and script history take only the token.
		/// </summary>
		Task<PatientDetailsResponse> GetPatientDetailsAsync(string accessToken);

		Task<ScriptHistoryResponse> GetScriptHistoryAsync(string accessToken);

		Task<RPSResponse> SubmitRPSRequestAsync(string accessToken, RPSRequest request);

		Task<SubmitScriptResponse> SubmitScriptAsync(string accessToken, SubmitScriptRequest request);

        Task<MedicalAidResponse> SubmitMedicalAidAsync(string accessToken, MedicalAidRequest request);

        /// <summary>
        /// Repeat requests reuse the SubmitScriptRequest and SubmitScriptResponse types from script
        /// submission.
        /// </summary>
        Task<SubmitScriptResponse> RequestRepeatAsync(string accessToken, SubmitScriptRequest request);

	}
}
