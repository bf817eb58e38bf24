// Stand-in for MvvmValidation (RuleResult): the outcome of one rule, valid or invalid with an error text.
namespace MvvmValidation
{
    public sealed class RuleResult
    {
        private RuleResult(bool isValid, string error)
        {
            IsValid = isValid;
            Error = error;
        }

        public bool IsValid { get; }

        public string Error { get; }

        public static RuleResult Assert(bool condition, string error)
        {
            return condition ? Valid() : Invalid(error);
        }

        public static RuleResult Valid()
        {
            return new RuleResult(true, null);
        }

        public static RuleResult Invalid(string error)
        {
            return new RuleResult(false, error);
        }
    }
}
