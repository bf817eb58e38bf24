// Stand-in for Plugin.Settings (CrossSettings): the settings instance; values live in memory, one set per file name.
// Adding a null value removes the key, as Android's SharedPreferences does. Test hook: Current.Clear().
using System.Collections.Generic;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new SettingsImplementation();

        private sealed class SettingsImplementation : ISettings
        {
            private readonly Dictionary<(string File, string Key), string> _values = new Dictionary<(string, string), string>();

            public string GetValueOrDefault(string key, string defaultValue, string fileName = null)
            {
                lock (_values)
                {
                    return _values.TryGetValue((fileName ?? string.Empty, key), out var value) ? value : defaultValue;
                }
            }

            public bool AddOrUpdateValue(string key, string value, string fileName = null)
            {
                lock (_values)
                {
                    if (value == null)
                    {
                        _values.Remove((fileName ?? string.Empty, key));
                    }
                    else
                    {
                        _values[(fileName ?? string.Empty, key)] = value;
                    }
                }

                return true;
            }

            public void Clear(string fileName = null)
            {
                lock (_values)
                {
                    var file = fileName ?? string.Empty;
                    var keys = new List<(string, string)>();
                    foreach (var entry in _values.Keys)
                    {
                        if (entry.File == file)
                        {
                            keys.Add(entry);
                        }
                    }

                    foreach (var entry in keys)
                    {
                        _values.Remove(entry);
                    }
                }
            }
        }
    }
}
