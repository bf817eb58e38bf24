namespace Renroren.Models.Pharmacy
{
	/// <summary>
	/// Medical aid data to be used for adding / updating a dependant / patient
	/// </summary>
	public class MedicalAidData
	{
		/// <summary>
		/// The Hybris ID
		/// </summary>
		public string HybrisId { get; set; }

		/// <summary>
		/// The Marconi ID
		/// </summary>
		public string MarconiId { get; set; }

		/// <summary>
		/// The dependant's / patient's first name
		/// </summary>
		public string FirstName { get; set; }

		/// <summary>
		/// The dependant's / patient's last name
		/// </summary>
		public string LastName { get; set; }

		/// <summary>
		/// The dependant's / patient's contact number
		/// </summary>
		public string ContactNumber { get; set; }

		/// <summary>
		/// The dependant's / patient's preferred pharmacy
		/// </summary>
		public string PreferredPharmacy { get; set; }

		/// <summary>
		/// Line 1 of the dependant's / patient's physical address
		/// </summary>
		public string Line1PhysicalAddress { get; set; }

		/// <summary>
		/// Line 2 of the dependant's / patient's physical address
		/// </summary>
		public string Line2PhysicalAddress { get; set; }

		/// <summary>
		/// The dependant's / patient's physical address suburb
		/// </summary>
		public string Suburb { get; set; }

		/// <summary>
		/// The dependant's / patient's physical address postal code
		/// </summary>
		public string Postalcode { get; set; }

		/// <summary>
		/// The name of the dependant's / patient's medical aid
		/// </summary>
		public string MedicalAidName { get; set; }

		/// <summary>
		/// The dependant's / patient's medical aid number
		/// </summary>
		public string MedicalAidNumber { get; set; }

		/// <summary>
		/// The dependant's / patient's medical aid code
		/// </summary>
		public string MedicalAidCode { get; set; }

		/// <summary>
		/// The dependant's / patient's medical aid's dependant code
		/// </summary>
		public int? MedicalAidDependantCode { get; set; }

		/// <summary>
		/// Unlike the response models, this class has no JsonProperty names, so if it is ever
		/// serialized, renaming a property changes the output. An unset DependantIndex is 0.
		/// </summary>
		public int DependantIndex { get; set; }

        /// <summary>
        /// Nothing here ties this flag to DependantIndex, so callers must keep the two consistent.
        /// Unlike the nullable MedicalAidDependantCode, an unset value is simply false.
        /// </summary>
        public bool IsForDependent{ get; set; }
	}
}
