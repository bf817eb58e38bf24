using Newtonsoft.Json;

namespace Renroren.Models.Pharmacy
{
	/// <summary>
	/// The patient's physical address
	/// </summary>
	public class PatientPhysicalAddress
	{
		/// <summary>
		/// Line 1 of the patient's physical address.
		/// </summary>
		/// <value>Line1.</value>
		[JsonProperty("line1")]
		public string Line1 { get; set; }

		/// <summary>
		/// Line 2 of the patient's physical address.
		/// </summary>
		/// <value>Line2.</value>
		[JsonProperty("line2", NullValueHandling = NullValueHandling.Ignore)]
		public string Line2 { get; set; }

		/// <summary>
		/// The patient's physical address suburb.
		/// </summary>
		/// <value>The suburb.</value>
		[JsonProperty("suburb", NullValueHandling = NullValueHandling.Ignore)]
		public string Suburb { get; set; }

		/// <summary>
		/// The patient's physical address postal code.
		/// </summary>
		/// <value>The postal code.</value>
		[JsonProperty("postalCode")]
		public string PostalCode { get; set; }
	}
}
