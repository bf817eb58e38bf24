using System;
using System.Linq;
using Newtonsoft.Json;

namespace Renroren.Models.Pharmacy
{
	/// <summary>
	/// The request result (Code and Message)..
	/// </summary>
	public class PatientDetailsResponse
	{
		/// <summary>
		/// The request result.
		/// </summary>
		/// <value>The result.</value>
		[JsonProperty("result")]
		public PharmacyResult Result{ get; set; }

		/// <summary>
		/// The patient.
		/// </summary>
		/// <value>The patient.</value>
		[JsonProperty("patient")]
		public PatientObject Patient { get; set; }

		/// <summary>
		/// The dependants.
		/// </summary>
		/// <value>The dependants.</value>
		[JsonProperty("dependants")]
		public PatientObject[] Dependants { get; set; }

		/// <summary>
		/// Defines a Pharmacy result object.
		/// </summary>
		public class PharmacyResult
		{
			/// <summary>
			/// The request result code.
			/// </summary>
			/// <value>The code.</value>
			[JsonProperty("code")]
			public string Code { get; set; }

			/// <summary>
			/// The request result message.
			/// </summary>
			/// <value>The message.</value>
			[JsonProperty("message")]
			public string Message { get; set; }
		}

		/// <summary>
		/// Defines a Pharmacy patient object.
		/// </summary>
		public class PatientObject
		{
			/// <summary>
			/// The request result.
			/// </summary>
			/// <value>The result.</value>
			[JsonProperty("result")]
			public PharmacyResult Result { get; set; }

			/// <summary>
			/// The patient details.
			/// </summary>
			/// <value>The patient details.</value>
			[JsonProperty("patientDetails")]
			public Details PatientDetails { get; set; }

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

		/// <summary>
		/// Defines a Pharmacy patient details object.
		/// </summary>
		public class Details
		{
			/// <summary>
			/// The patient's phone number.
			/// </summary>
			/// <value>The contact number.</value>
			[JsonProperty("contactNumber")]
			public string ContactNumber { get; set; }

			/// <summary>
			/// The date of birth.
			/// </summary>
			/// <value>The DOB.</value>
			[JsonProperty("dateOfBirth")]
			public string DOB { get; set; }

			/// <summary>
			/// The first name.
			/// </summary>
			/// <value>The name of the first.</value>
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
			[JsonProperty("idNumber")]
			public string IdNumber { get; set; }

			/// <summary>
			/// The last name.
			/// </summary>
			/// <value>The name of the last.</value>
			[JsonProperty("lastName")]
			public string LastName { get; set; }

			/// <summary>
			/// Whether the patient is a MyMedicine patient
			/// </summary>
			[JsonProperty("myMedicinePatient")]
			public bool IsMyMedicinePatient { get; set; }

			/// <summary>
			/// The physical address.
			/// </summary>
			/// <value>The physical address.</value>
			[JsonProperty("physicalAddress")]
			public PatientPhysicalAddress PhysicalAddress { get; set; }

			/// <summary>
			/// The preferred pharmacy.
			/// </summary>
			/// <value>The preferred pharmacy.</value>
			[JsonProperty("preferredPharmacy")]
			public string PreferredPharmacyList { get; set; }

			/// <summary>
			/// Gets the parsed preferred pharmacy.
			/// </summary>
			/// <value>The parsed preferred pharmacy.</value>
			[JsonIgnore]
			public string PreferredPharmacy 
			{
				// Derived from the comma-separated PreferredPharmacyList, and never serialized, so
				// setting the list is the only way to change it. The last non-empty entry wins:
				// "a,b,c" gives "c".
				get 
				{
					// Null or "" yields null rather than an empty string.
					if (string.IsNullOrEmpty(PreferredPharmacyList))
						return null;

					// RemoveEmptyEntries drops blanks from doubled or trailing commas, so ",,x,"
					// gives "x". Entries are not trimmed: "a, b" gives " b" with its leading
					// space.
					var result = PreferredPharmacyList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
					// Input made only of commas, such as ",,,", leaves no entries, so the result
					// is null rather than an exception from Last().
					if (result is null || !result.Any())
						return null;

					// Callers that need the full list must read PreferredPharmacyList; only the
					// last entry is returned here.
					return result.Last();
				}
			}

			/// <summary>
			/// The relationship.
			/// </summary>
			/// <value>The relationship.</value>
			[JsonProperty("relationship")]
			public string Relationship { get; set; }

			/// <summary>
			/// The title.
			/// </summary>
			/// <value>The title.</value>
			[JsonProperty("title")]
			public string Title { get; set; }

			/// <summary>
			/// The medical aid.
			/// </summary>
			/// <value>The medical aid.</value>
			[JsonProperty("medicalAid")]
			public MedicalAidDetails MedicalAid { get; set; }

			/// <summary>
			/// The club card id.
			/// </summary>
			/// <value>The club card id.</value>
			[JsonProperty("clubCardId")]
			public string ClubCardId { get; set; }
		}
	}
}
