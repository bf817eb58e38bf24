using Newtonsoft.Json;

namespace Renroren.Models.Pharmacy
{
	/// <summary>
	/// ScriptNo is read as a long, not a string, so any leading zeros in the prescription number
	/// are lost.
	/// </summary>
	public class PrescriptionDetails
	{
		/// <summary>
		/// The doctor's details.
		/// </summary>
		/// <value>The doctor.</value>
		[JsonProperty("doctorDetails")]
        public DoctorDetails Doctor { get; set; }

		/// <summary>
		/// The prescription number.
		/// </summary>
		/// <value>The script number.</value>
		[JsonProperty("scriptNo")]
        public long ScriptNo { get; set; }

		/// <summary>
		/// The prescription type.
		/// </summary>
		/// <value>The type of the script.</value>
		[JsonProperty("scriptType")]
        public string ScriptType { get; set; }
    }
}
