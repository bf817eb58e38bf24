using MvvmValidation;
using Renroren.Helpers;

namespace Renroren.Extensions
{
    public static class ValidationResultExtensions
    {
        /// <summary>
        /// The errors of a validation as "property name -> message" (the first message when a property has several).
        /// </summary>
        public static ObservableDictionary<string, string> AsObservableDictionary(this ValidationResult result)
        {
            var dictionary = new ObservableDictionary<string, string>();

            foreach (var error in result.ErrorList)
            {
                // Errors without a target share one key, so only the first of them is kept.
                var key = error.Target?.ToString() ?? string.Empty;
                // The first message per property wins, and later messages for the same property
                // are dropped.
                if (!dictionary.ContainsKey(key))
                {
                    dictionary.Add(key, error.ErrorText);
                }
            }

            return dictionary;
        }
    }
}
