// Stand-in for Mono.Android (Android.Content.ISharedPreferences): preferences kept in memory on the stand-in
// device per file name; an editor collects changes and writes them on Apply/Commit.
using System.Collections.Generic;

namespace Android.Content
{
    public interface ISharedPreferences : Android.Runtime.IJavaObject
    {
        IDictionary<string, object> All { get; }

        bool Contains(string key);

        string GetString(string key, string defValue);

        int GetInt(string key, int defValue);

        long GetLong(string key, long defValue);

        bool GetBoolean(string key, bool defValue);

        float GetFloat(string key, float defValue);

        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
    {
        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor PutInt(string key, int value);

        ISharedPreferencesEditor PutLong(string key, long value);

        ISharedPreferencesEditor PutBoolean(string key, bool value);

        ISharedPreferencesEditor PutFloat(string key, float value);

        ISharedPreferencesEditor Remove(string key);

        ISharedPreferencesEditor Clear();

        void Apply();

        bool Commit();
    }

    internal sealed class MemorySharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public IDictionary<string, object> All
        {
            get
            {
                lock (_values)
                {
                    return new Dictionary<string, object>(_values);
                }
            }
        }

        public bool Contains(string key)
        {
            lock (_values)
            {
                return _values.ContainsKey(key);
            }
        }

        public string GetString(string key, string defValue) => Get(key, defValue);

        public int GetInt(string key, int defValue) => Get(key, defValue);

        public long GetLong(string key, long defValue) => Get(key, defValue);

        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);

        public float GetFloat(string key, float defValue) => Get(key, defValue);

        public ISharedPreferencesEditor Edit() => new Editor(this);

        private T Get<T>(string key, T defValue)
        {
            lock (_values)
            {
                // A value stored under another type gives the default here; Android throws
                // ClassCastException, for example when GetInt reads a key written with PutString.
                return key != null && _values.TryGetValue(key, out var value) && value is T typed ? typed : defValue;
            }
        }

        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly MemorySharedPreferences _owner;
            private readonly Dictionary<string, object> _changes = new Dictionary<string, object>();
            private readonly HashSet<string> _removed = new HashSet<string>();
            private bool _clear;

            public Editor(MemorySharedPreferences owner)
            {
                _owner = owner;
            }

            public ISharedPreferencesEditor PutString(string key, string value) => value == null ? Remove(key) : Put(key, value);

            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);

            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);

            public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);

            public ISharedPreferencesEditor Remove(string key)
            {
                _changes.Remove(key);
                _removed.Add(key);
                return this;
            }

            public ISharedPreferencesEditor Clear()
            {
                _clear = true;
                return this;
            }

            public void Apply() => Commit();

            public bool Commit()
            {
                lock (_owner._values)
                {
                    if (_clear)
                    {
                        _owner._values.Clear();
                    }

                    foreach (var key in _removed)
                    {
                        _owner._values.Remove(key);
                    }

                    foreach (var pair in _changes)
                    {
                        _owner._values[pair.Key] = pair.Value;
                    }
                }

                // Nothing is written to storage in this stub, so the result is always true.
                return true;
            }

            private ISharedPreferencesEditor Put(string key, object value)
            {
                _removed.Remove(key);
                _changes[key] = value;
                return this;
            }
        }
    }
}
