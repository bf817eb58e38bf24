/*
 * Stores string values by key in private-mode shared preferences; a null value removes the key,
 * and a missing key reads back as null.
 */
using Android.App;
using Android.Content;
using Renroren.Interfaces;

namespace Renroren.Droid.Helpers
{
    /// <summary>
    /// Secure storage of the app's secrets, kept in the application's private shared preferences.
    /// </summary>
    public class KeyVaultStorage : ISecureStorage
    {
        private const string PreferencesName = "KeyVaultStorage";

        public string GetValue(string key)
        {
            return Preferences.GetString(key, null);
        }

        public void SetValue(string key, string value)
        {
            if (value == null)
            {
                Remove(key);
                return;
            }

            // Apply updates the in-memory values at once and writes to disk in the background, so
            // a read right after this sees the new value.
            Preferences.Edit().PutString(key, value).Apply();
        }

        public void Remove(string key)
        {
            Preferences.Edit().Remove(key).Apply();
        }

        private static ISharedPreferences Preferences => Application.Context.GetSharedPreferences(PreferencesName, FileCreationMode.Private);
    }
}
