namespace Renroren.Models
{
    /// <summary>
    ///     A message dto that's used between all validations and all views
    ///     </summary>
    public class TValidationError
    {
        /// <summary>
        ///     Message to be shown as an error from the validation pipeline.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        ///     Request to immediately force a validation on an input.
        /// </summary>
        public bool ForceValidate { get; set; }

        /// <summary>
        ///     When set to true, will look at the pipeline, instead of just the specific input
        ///     when doing live validation.
        /// </summary>
        public bool DoLiveValidation { get; set; }
    }
}
