// Stand-in for Mono.Android (Android.OS.Bundle): a string-keyed map of values, as intents, fragments and saved
// state carry them.
using System.Collections.Generic;

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object, IParcelable
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Bundle()
        {
        }

        public Bundle(Bundle b)
        {
            if (b != null)
            {
                PutAll(b);
            }
        }

        /// <summary>
        /// Returns a copy of the keys, where Android's keySet is a live view of the bundle's keys.
        /// </summary>
        public ICollection<string> KeySet() => new List<string>(_values.Keys);

        public int Size() => _values.Count;

        public bool IsEmpty => _values.Count == 0;

        public bool ContainsKey(string key) => key != null && _values.ContainsKey(key);

        public void Remove(string key) => _values.Remove(key);

        public void Clear() => _values.Clear();

        public void PutAll(Bundle bundle)
        {
            foreach (var pair in bundle._values)
            {
                _values[pair.Key] = pair.Value;
            }
        }

        public object Get(string key) => key != null && _values.TryGetValue(key, out var value) ? value : null;

        /// <summary>
        /// Every Put with a null key throws ArgumentNullException from the dictionary here, while
        /// Android's Bundle accepts null keys.
        /// </summary>
        public void PutString(string key, string value) => _values[key] = value;

        public void PutInt(string key, int value) => _values[key] = value;

        public void PutLong(string key, long value) => _values[key] = value;

        public void PutBoolean(string key, bool value) => _values[key] = value;

        public void PutBundle(string key, Bundle value) => _values[key] = value;

        public string GetString(string key) => Get(key) as string;

        public string GetString(string key, string defaultValue) => Get(key) as string ?? defaultValue;

        public int GetInt(string key) => GetInt(key, 0);

        public int GetInt(string key, int defaultValue) => Get(key) is int value ? value : defaultValue;

        public long GetLong(string key) => GetLong(key, 0L);

        public long GetLong(string key, long defaultValue) => Get(key) is long value ? value : defaultValue;

        public bool GetBoolean(string key) => GetBoolean(key, false);

        public bool GetBoolean(string key, bool defaultValue) => Get(key) is bool value ? value : defaultValue;

        public Bundle GetBundle(string key) => Get(key) as Bundle;
    }
}
