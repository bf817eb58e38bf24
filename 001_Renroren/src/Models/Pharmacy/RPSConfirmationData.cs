namespace Renroren.Models.Pharmacy
{
    /// <summary>
    /// Navigation parameter of the Repeat Prescription Service confirmation page: the repeat being ordered.
    /// </summary>
    public class RPSConfirmationData
    {
        public bool IsPaymentMethodMedicalAid { get; set; }

        public bool IsAcceptGenericsFlag { get; set; }

        public string SpecialInstructions { get; set; }

        /// <summary>
        /// Keep this consistent with DependentIndex: when this is false, the index should be -1.
        /// </summary>
        public bool IsScriptForDependent { get; set; }

        /// <summary>
        /// A long, like ScriptLine.ItemId and ScriptSubmission.ScriptNumber.
        /// </summary>
        public long SelectedScriptNumber { get; set; }

        public long SelectedItemId { get; set; }

        /// <summary>
        /// Index of the dependant the script is for; -1 for the patient.
        /// </summary>
        public int DependentIndex { get; set; }

        public string PharmacyId { get; set; }
    }
}
