using System;
using Renroren.Converters;
using Newtonsoft.Json;

namespace Renroren.Models.Pharmacy
{
	/// <summary>
	/// Unlike Details.DOB in PatientDetailsResponse, which stays a raw string, DateOfBirth is
	/// parsed through IsoDateConverter into a non-nullable DateTime, so an absent field leaves
	/// DateTime.MinValue. PreferredPharmacy is kept exactly as sent and is not split on commas.
	/// Members marked NullValueHandling.Ignore are left out of serialized output when null, and a
	/// JSON null leaves their current value untouched. IsMyMedicinePatient and AcceptGeneric are
	/// false when absent.
	/// </summary>
	public class PatientScriptDetails
	{
		/// <summary>
		/// The patient's phone number.
		/// </summary>
		/// <value>The contact number.</value>
		[JsonProperty("contactNumber")]
		public string ContactNumber { get; set; }

		/// <summary>
		/// The patient's date of birth.
		/// </summary>
		/// <value>The date of birth.</value>
		[JsonProperty("dateOfBirth")]
		[JsonConverter(typeof(IsoDateConverter))]
		public DateTime DateOfBirth { get; set; }

		/// <summary>
		/// The first name.
		/// </summary>
		/// <value>The first name.</value>
		[JsonProperty("firstName")]
		public string FirstName { get; set; }

		/// <summary>
		/// The gender.
		/// </summary>
		/// <value>The gender.</value>
		[JsonProperty("gender")]
		public string Gender { get; set; }

		/// <summary>
		/// The ID number.
		/// </summary>
		/// <value>The id number.</value>
		[JsonProperty("idNumber", NullValueHandling = NullValueHandling.Ignore)]
		public string IdNumber { get; set; }

		/// <summary>
		/// The last name.
		/// </summary>
		/// <value>The last name.</value>
		[JsonProperty("lastName")]
		public string LastName { get; set; }

		/// <summary>
		/// Gets or sets the is my my medicine patient.
		/// </summary>
		/// <value>The is my my medicine patient.</value>
		[JsonProperty("myMedicinePatient")]
		public bool IsMyMedicinePatient { get; set; }

		/// <summary>
		/// The physical address.
		/// </summary>
		/// <value>The physical address.</value>
		[JsonProperty("physicalAddress", NullValueHandling = NullValueHandling.Ignore)]
		public PatientPhysicalAddress PhysicalAddress { get; set; }

		/// <summary>
		/// The preferred pharmacy.
		/// </summary>
		/// <value>The preferred pharmacy.</value>
		[JsonProperty("preferredPharmacy", NullValueHandling = NullValueHandling.Ignore)]
		public string PreferredPharmacy { get; set; }

		/// <summary>
		/// Gets or sets the relationship.
		/// </summary>
		/// <value>The relationship.</value>
		[JsonProperty("relationship", NullValueHandling = NullValueHandling.Ignore)]
		public string Relationship { get; set; }

		/// <summary>
		/// Gets or sets the title.
		/// </summary>
		/// <value>The title.</value>
		[JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
		public string Title { get; set; }

		/// <summary>
		/// Gets or sets the allergies.
		/// </summary>
		/// <value>The allergies.</value>
		[JsonProperty("allergies", NullValueHandling = NullValueHandling.Ignore)]
		public string Allergies { get; set; }

		/// <summary>
		/// Gets or sets the accept generic.
		/// </summary>
		/// <value>The accept generic.</value>
		[JsonProperty("acceptGeneric")]
		public bool AcceptGeneric { get; set; }

		/// <summary>
		/// The club card id.
		/// </summary>
		/// <value>The club card id.</value>
		[JsonProperty("clubCardId", NullValueHandling = NullValueHandling.Ignore)]
		public string ClubCardId { get; set; }

		/// <summary>
		/// Gets the medical aid.
		/// </summary>
		/// <value>The medical aid.</value>
		[JsonProperty("medicalAid", NullValueHandling = NullValueHandling.Ignore)]	
		public MedicalAidDetails MedicalAid { get; set; }

		/// <summary>
		/// Gets or sets the linked marconi identifier.
		/// </summary>
		/// <value>The linked marconi identifier.</value>
		[JsonProperty("linkedMarconiId", NullValueHandling = NullValueHandling.Ignore)]
		public string LinkedMarconiId { get; set; }
	}
}
