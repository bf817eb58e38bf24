using Newtonsoft.Json;

namespace Renroren.Models.Pharmacy
{
	/// <summary>
	/// Root object for prescriptions data
	/// </summary>
	public class PatientRoot
	{
		/// <summary>
		/// The patient
		/// </summary>
		[JsonProperty("patient")]
        public PatientScripts Patient { get; set; }

		/// <summary>
		/// The current prescriptions
		/// </summary>
		[JsonProperty("scriptCurrent")]
        public ScriptDetail[] ScriptCurrent { get; set; }

		/// <summary>
		/// The historical prescriptions
		/// </summary>
		[JsonProperty("scriptHistory")]
        public ScriptDetail[] ScriptHistory { get; set; }
    }
}
