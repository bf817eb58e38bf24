// Stand-in for MvvmValidation (ValidationResult): the errors found by one validation run; valid when there are none.
using System;
using System.Linq;

namespace MvvmValidation
{
    public sealed class ValidationResult
    {
        internal ValidationResult(ValidationErrorCollection errorList)
        {
            ErrorList = errorList;
        }

        public bool IsValid => ErrorList.Count == 0;

        public ValidationErrorCollection ErrorList { get; }

        public override string ToString()
        {
            return string.Join(Environment.NewLine, ErrorList.Select(e => e.ErrorText));
        }
    }
}
