// Stand-in for Xamarin.Essentials (Preferences): string preferences kept in memory for the life of the process.
// Test hook: Clear() forgets every value.
using System.Collections.Concurrent;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        /// <summary>
        /// Memory only, unlike Xamarin.Essentials, which keeps preferences in device storage.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> Values = new ConcurrentDictionary<string, string>();

        public static string Get(string key, string defaultValue)
        {
            return Values.TryGetValue(key, out var value) ? value : defaultValue;
        }

        /// <summary>
        /// Stores the value; null removes the key, as on Android.
        /// </summary>
        public static void Set(string key, string value)
        {
            if (value == null)
            {
                Values.TryRemove(key, out _);
            }
            else
            {
                Values[key] = value;
            }
        }

        public static void Clear()
        {
            Values.Clear();
        }
    }
}
