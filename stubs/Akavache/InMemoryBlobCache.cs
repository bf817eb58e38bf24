// Stand-in for Akavache (InMemoryBlobCache): entries keyed by string, each holding the value as JSON (Newtonsoft),
// the type it was stored as, and an optional absolute expiry. An expired entry counts as missing and is dropped when read.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;

namespace Akavache
{
    public class InMemoryBlobCache : IBlobCache
    {
        private readonly object _sync = new object();
        private readonly Dictionary<string, Entry> _entries = new Dictionary<string, Entry>();

        public CacheResult<Unit> Flush()
        {
            return CacheResult.Done();
        }

        /// <summary>
        /// Put and TryGet have no public counterpart in Akavache, whose InMemoryBlobCache
        /// implements IBlobCache's Insert and Get over byte arrays; this stub keeps JSON text and
        /// exposes only Flush.
        /// </summary>
        internal void Put(string key, Type type, string json, DateTimeOffset? expiresAt)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            lock (_sync)
            {
                _entries[key] = new Entry(type, json, expiresAt);
            }
        }

        internal bool TryGet(string key, out string json)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            lock (_sync)
            {
                if (_entries.TryGetValue(key, out var entry))
                {
                    if (entry.ExpiresAt == null || entry.ExpiresAt.Value > DateTimeOffset.Now)
                    {
                        json = entry.Json;
                        return true;
                    }

                    _entries.Remove(key);
                }
            }

            json = null;
            return false;
        }

        internal void Remove(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            lock (_sync)
            {
                _entries.Remove(key);
            }
        }

        internal void RemoveAllOfType(Type type)
        {
            lock (_sync)
            {
                foreach (var key in _entries.Where(e => e.Value.Type == type).Select(e => e.Key).ToList())
                {
                    _entries.Remove(key);
                }
            }
        }

        private sealed class Entry
        {
            public Entry(Type type, string json, DateTimeOffset? expiresAt)
            {
                Type = type;
                Json = json;
                ExpiresAt = expiresAt;
            }

            public Type Type { get; }

            public string Json { get; }

            public DateTimeOffset? ExpiresAt { get; }
        }
    }
}
