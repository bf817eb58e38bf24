namespace Renroren.Helpers
{
    public static class StringHelper
    {
        /// <summary>
        /// True when <paramref name="value"/> is null, empty or only white space.
        /// </summary>
        public static bool IsNullOrWhiteSpace(this string value)
        {
            // As an extension method, this can be called on a null reference without throwing.
            return string.IsNullOrWhiteSpace(value);
        }
    }
}
