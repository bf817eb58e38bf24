using Newtonsoft.Json;

namespace Renroren.Models.Pharmacy
{
	/// <summary>
	/// Both identifiers are strings, so leading zeros and non-digit characters are kept.
	/// </summary>
	public class PharmacyIdentifier
	{
		/// <summary>
		/// The Rams number.
		/// </summary>
		/// <value>The rams number.</value>
		[JsonProperty("ramsNumber")]
		public string RamsNumber { get; set; }

		/// <summary>
		/// The store id.
		/// </summary>
		/// <value>The store id.</value>
		[JsonProperty("storeId")]
		public string StoreId { get; set; }
	}
}
