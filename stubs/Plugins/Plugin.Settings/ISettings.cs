// Stand-in for Plugin.Settings (Plugin.Settings.Abstractions.ISettings): the app's key/value settings.
// String is the only reference-type overload, so a bare `null` default binds to it.
namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);

        bool AddOrUpdateValue(string key, string value, string fileName = null);

        /// <summary>
        /// Forgets every value of the file (null = the default file). Tests use it to start clean.
        /// </summary>
        void Clear(string fileName = null);
    }
}
