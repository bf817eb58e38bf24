// Stand-in for Akavache (JsonSerializationMixin): the object API the project uses on a cache. Values are stored as JSON
// (Newtonsoft) with the type they were stored as and their absolute expiry (null = never).
// - GetObject<T>: the stored value; a missing or expired key fails with KeyNotFoundException.
// - GetOrFetchObject<T>: the stored value while it is fresh; otherwise awaits fetchFunc, stores its result (null too) and
//   returns it. Exceptions from fetchFunc reach the caller and nothing is stored.
// - InsertObject<T>: stores at once, whether or not the result is awaited.
// - InvalidateObject<T>: removes the key whatever type it was stored as (the project invalidates some keys under another
//   type than it stored them with, e.g. TermsAndConditionResponse for the AppOnlyDeals key, and means to clear them).
// - InvalidateAllObjects<T>: removes every entry stored as T.
// Every call does its work before returning; failures are delivered when the result is awaited.
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Akavache
{
    public static class JsonSerializationMixin
    {
        public static CacheResult<T> GetObject<T>(this IBlobCache blobCache, string key)
        {
            try
            {
                if (!Store(blobCache).TryGet(key, out var json))
                {
                    throw new KeyNotFoundException($"The given key '{key}' was not present in the cache.");
                }

                return CacheResult.From(Task.FromResult(JsonConvert.DeserializeObject<T>(json)));
            }
            catch (Exception ex)
            {
                return CacheResult.Failed<T>(ex);
            }
        }

        public static CacheResult<T> GetOrFetchObject<T>(
            this IBlobCache blobCache,
            string key,
            Func<Task<T>> fetchFunc,
            DateTimeOffset? absoluteExpiration = null)
        {
            return CacheResult.From(GetOrFetch(blobCache, key, fetchFunc, absoluteExpiration));
        }

        public static CacheResult<Unit> InsertObject<T>(
            this IBlobCache blobCache,
            string key,
            T value,
            DateTimeOffset? absoluteExpiration = null)
        {
            try
            {
                Store(blobCache).Put(key, typeof(T), JsonConvert.SerializeObject(value), absoluteExpiration);
                return CacheResult.Done();
            }
            catch (Exception ex)
            {
                return CacheResult.Failed<Unit>(ex);
            }
        }

        public static CacheResult<Unit> InvalidateObject<T>(this IBlobCache blobCache, string key)
        {
            try
            {
                Store(blobCache).Remove(key);
                return CacheResult.Done();
            }
            catch (Exception ex)
            {
                return CacheResult.Failed<Unit>(ex);
            }
        }

        public static CacheResult<Unit> InvalidateAllObjects<T>(this IBlobCache blobCache)
        {
            try
            {
                Store(blobCache).RemoveAllOfType(typeof(T));
                return CacheResult.Done();
            }
            catch (Exception ex)
            {
                return CacheResult.Failed<Unit>(ex);
            }
        }

        private static async Task<T> GetOrFetch<T>(
            IBlobCache blobCache,
            string key,
            Func<Task<T>> fetchFunc,
            DateTimeOffset? absoluteExpiration)
        {
            if (fetchFunc == null)
            {
                throw new ArgumentNullException(nameof(fetchFunc));
            }

            var store = Store(blobCache);
            if (store.TryGet(key, out var json))
            {
                return JsonConvert.DeserializeObject<T>(json);
            }

            var value = await fetchFunc().ConfigureAwait(false);
            store.Put(key, typeof(T), JsonConvert.SerializeObject(value), absoluteExpiration);
            return value;
        }

        private static InMemoryBlobCache Store(IBlobCache blobCache)
        {
            if (blobCache == null)
            {
                throw new ArgumentNullException(nameof(blobCache));
            }

            return blobCache as InMemoryBlobCache
                ?? throw new NotSupportedException("This stand-in stores objects only in an InMemoryBlobCache.");
        }
    }
}
