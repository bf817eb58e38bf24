namespace Renroren.Models.Pharmacy
{
    /// <summary>
    /// Navigation parameter of the page shown after several repeats were ordered at once.
    /// </summary>
    public class ScriptsSubmittedNavigationModel
    {
        /// <summary>
        /// JSON list of the request-for-medicine numbers of the repeats that were ordered.
        /// </summary>
        public string ReferenceNumbersList { get; set; }

        /// <summary>
        /// JSON list of the names of the medicines whose repeat failed.
        /// </summary>
        public string ErrorReferenceNumbersList { get; set; }

        /// <summary>
        /// Both lists are JSON strings that ReferenceNumberModel reads as plain values; for
        /// example, [1234, 1235] gives two lines.
        /// </summary>
        public bool IsMyMedicinePatient { get; set; }

        public string ContactNumber { get; set; }

        public string PharmacyName { get; set; }

        public string StoreId { get; set; }
    }
}
