/*
 * Pharmacy patient operations without an access token. They cover registering and updating the
 * patient and dependants, reading details and script history, and submitting RPS requests,
 * scripts, medical aid and repeat requests. Every async method matches an IPharmacyService method
 * that takes a token.
 */
using System.Threading.Tasks;
using Renroren.Models.Pharmacy;
using Renroren.Enumerations;
using Renroren.Models.MedicalAid;

namespace Renroren.Managers
{
	public interface IPharmacyManager
	{
		Task<RegisterPatientResponse> RegisterPatientAsync(RegisterPatientRequest patient);

		Task<RegisterPatientResponse> UpdatePatientAsync(RegisterPatientRequest patient);

		Task<RegisterPatientResponse> RegisterDependantAsync(RegisterDependantRequest patient);

		/// <summary>
		/// Update takes UpdateDependantRequest while registration takes RegisterDependantRequest;
		/// both return RegisterPatientResponse.
		/// </summary>
		Task<RegisterPatientResponse> UpdateDependantAsync(UpdateDependantRequest patient);

		Task<PatientDetailsResponse> GetPatientDetailsAsync();

		Task<ScriptHistoryResponse> GetScriptHistoryAsync();

		Task<RPSResponse> SubmitRPSRequestAsync(RPSRequest patient);

		Task<SubmitScriptResponse> SubmitScriptAsync(SubmitScriptRequest request);
		Task<MedicalAidResponse> SubmitMedicalAidAsync(MedicalAidRequest request);
		Task<SubmitScriptResponse> RequestRepeatAsync(SubmitScriptRequest request);

		/// <summary>
		/// The only synchronous member, with no IPharmacyService counterpart: it turns an already
		/// fetched PatientDetailsResponse, such as the result of GetPatientDetailsAsync, into a
		/// PharmacyRegistrationStatus.
		/// </summary>
		PharmacyRegistrationStatus GetRegistrationStatus(PatientDetailsResponse response);
	}
}
