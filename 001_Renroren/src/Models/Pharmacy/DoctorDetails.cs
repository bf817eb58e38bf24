using Newtonsoft.Json;

namespace Renroren.Models.Pharmacy
{
	/// <summary>
	/// The doctor details
	/// </summary>
	public class DoctorDetails
	{
		/// <summary>
		/// The doctor's contact number.
		/// </summary>
		/// <value>The contact number.</value>
		[JsonProperty("contactNumber")]
		public string ContactNumber { get; set; }

		/// <summary>
		/// The doctor's name.
		/// </summary>
		/// <value>The name.</value>
		[JsonProperty("name")]
		public string Name { get; set; }

		/// <summary>
		/// The doctor's practice number.
		/// </summary>
		/// <value>The practice number.</value>
		[JsonProperty("practiceNumber")]
		public string PracticeNumber { get; set; }
	}
}
