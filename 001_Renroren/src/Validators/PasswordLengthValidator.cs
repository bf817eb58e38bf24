/*
 * Accepts a password only if it is not blank and has 6 to 255 characters inclusive, with spaces
 * counted.
 */
namespace Renroren.Validators
{
    public static class PasswordLengthValidator
    {
        public static bool IsValid(string password)
        {
            if (string.IsNullOrWhiteSpace(password))
            {
                return false;
            }

            return password.Length >= 6 && password.Length <= 255;
        }
    }
}
