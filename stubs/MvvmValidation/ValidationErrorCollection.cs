// Stand-in for MvvmValidation (ValidationErrorCollection): the read-only list of errors of a ValidationResult.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MvvmValidation
{
    public sealed class ValidationErrorCollection : ReadOnlyCollection<ValidationError>
    {
        internal ValidationErrorCollection(IList<ValidationError> errors)
            : base(errors)
        {
        }
    }
}
