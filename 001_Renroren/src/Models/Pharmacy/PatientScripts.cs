using Newtonsoft.Json;

namespace Renroren.Models.Pharmacy
{
	/// <summary>
	/// Defines a Pharmacy patient object.
	/// </summary>
	public class PatientScripts
	{
		/// <summary>
		/// The patient details.
		/// </summary>
		/// <value>The patient details.</value>
		[JsonProperty("patientDetails")]
		public PatientScriptDetails PatientDetails { get; set; }

		/// <summary>
		/// The patient identifier.
		/// </summary>
		/// <value>The patient identifier.</value>
		[JsonProperty("patientIdentifier")]
		public PatientId PatientIdentifier { get; set; }

		/// <summary>
		/// Whether the patient is valid.
		/// </summary>
		/// <value><c>true</c> if is validated; otherwise, <c>false</c>.</value>
		[JsonProperty("validated")]
		public bool IsValidated { get; set; }
	}
}
