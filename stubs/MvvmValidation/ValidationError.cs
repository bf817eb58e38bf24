// Stand-in for MvvmValidation (ValidationError): one failed rule; Target is the target's name (a string).
namespace MvvmValidation
{
    public sealed class ValidationError
    {
        internal ValidationError(object target, string errorText)
        {
            Target = target;
            ErrorText = errorText;
        }

        public object Target { get; }

        public string ErrorText { get; }

        public override string ToString()
        {
            return ErrorText;
        }
    }
}
