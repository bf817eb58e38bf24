namespace Renroren.Models.Pharmacy
{
    /// <summary>
    /// Navigation parameter of the page shown after a script or a repeat was submitted.
    /// </summary>
    public class ScriptSubmission
    {
        /// <summary>
        /// The request-for-medicine number the pharmacy returned (shown as "RFM-n").
        /// </summary>
        public int ReferenceNumber { get; set; }

        public string ContactNumber { get; set; }

        public string PharmacyName { get; set; }

        public string StoreId { get; set; }

        public bool IsRepeat { get; set; }

        public bool IsMyMedicinePatient { get; set; }

        public bool ShowRepeatPrescriptionView { get; set; }

        /// <summary>
        /// Index of the dependant the script is for; -1 for the patient.
        /// </summary>
        public int DependantIndex { get; set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// Script number and item id are longs, as in ScriptLine. ReferenceNumber is an int like
        /// SubmitScriptResponse.RequestForMedicineId; 1234 shows as "RFM-1234".
        /// </summary>
        public long ScriptNumber { get; set; }

        public long ItemId { get; set; }
    }
}
