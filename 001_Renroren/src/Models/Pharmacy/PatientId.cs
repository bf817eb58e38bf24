using Newtonsoft.Json;

namespace Renroren.Models.Pharmacy
{
	/// <summary>
	/// The patient's ID
	/// </summary>
	public class PatientId
	{
		/// <summary>
		/// The patient's Hybris ID.
		/// </summary>
		/// <value>The hybris ID.</value>
		[JsonProperty("hybrisId", NullValueHandling = NullValueHandling.Ignore)]
		public string HybrisId { get; set; }

		/// <summary>
		/// The patient's Marconi ID.
		/// </summary>
		/// <value>The marconi ID.</value>
		[JsonProperty("marconiId", NullValueHandling = NullValueHandling.Ignore)]
		public string MarconiId { get; set; }
	}
}
