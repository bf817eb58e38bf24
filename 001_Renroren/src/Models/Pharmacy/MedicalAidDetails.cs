using Newtonsoft.Json;

namespace Renroren.Models.Pharmacy
{
	/// <summary>
	/// The medical aid details
	/// </summary>
	public class MedicalAidDetails
	{
		/// <summary>
		/// The medical aid's name.
		/// </summary>
		/// <value>The name.</value>
		[JsonProperty("name")]
		public string Name { get; set; }

		/// <summary>
		/// The medical aid's code.
		/// </summary>
		/// <value>The code.</value>
		[JsonProperty("code", NullValueHandling = NullValueHandling.Ignore)]
		public string Code { get; set; }

		/// <summary>
		/// The medical aid's number.
		/// </summary>
		/// <value>The number.</value>
		[JsonProperty("number")]
		public string Number { get; set; }

		/// <summary>
		/// The medical aid's dependant code.
		/// </summary>
		/// <value>The dependant code.</value>
		[JsonProperty("dependantCode")]
		public int? DependantCode { get; set; }
	}
}
