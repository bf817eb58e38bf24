using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reactive;
using System.Threading.Tasks;
using Akavache;
using MvvmCross;
using Renroren.Interfaces;

namespace Renroren.Helpers
{
    /// <summary>
    /// Images (logos, banners) downloaded once and kept in the local cache under a key, usually their URL.
    /// </summary>
    public static class ImageDownloadHelper
    {
        /// <summary>
        /// The image cached under <paramref name="cacheKey"/>, else downloaded from <paramref name="url"/> and cached for
        /// <paramref name="cachedTimeInHours"/> hours. Null when it cannot be downloaded.
        /// </summary>
        public static async Task<byte[]> DownloadImage(string url, string cacheKey, int cachedTimeInHours)
        {
            // A missing or expired entry reads as null, which leads to a fresh download.
            var cached = await GetObjectFromDatabase(cacheKey).ConfigureAwait(false);
            if (cached != null)
            {
                return cached;
            }

            try
            {
                // The client is resolved from the MvvmCross container on each call, so it must be
                // registered before the first download.
                var client = Mvx.IoCProvider.Resolve<IModernHttpClient>();
                using (var request = new HttpRequestMessage(HttpMethod.Get, url))
                using (var response = await client.SendAsync(request).ConfigureAwait(false))
                {
                    // A failed status is not cached, so the next call tries the download again.
                    if (!response.IsSuccessStatusCode)
                    {
                        return null;
                    }

                    var data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    // This is awaited so the entry is stored before the data is returned and a
                    // failed write is not lost.
                    await InsertObjectIntoDatabase(cacheKey, data, cachedTimeInHours);
                    return data;
                }
            }
            catch (HttpRequestException)
            {
                return null;
            }
            catch (TaskCanceledException)
            {
                // An HttpClient timeout surfaces as this exception, so a slow download gives null.
                return null;
            }
        }

        /// <summary>
        /// The image cached under <paramref name="key"/>, or null when there is none (or it expired).
        /// </summary>
        public static async Task<byte[]> GetObjectFromDatabase(string key)
        {
            // A null or empty key counts as a miss and never reaches the cache.
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            try
            {
                return await BlobCache.LocalMachine.GetObject<byte[]>(key);
            }
            catch (KeyNotFoundException)
            {
                // Akavache reports a missing or expired key with this exception.
                return null;
            }
        }

        /// <summary>
        /// Caches <paramref name="data"/> under <paramref name="key"/> for <paramref name="cachedTimeInHours"/> hours.
        /// The value is stored at once; the result may be awaited to see a failure.
        /// </summary>
        public static CacheResult<Unit> InsertObjectIntoDatabase(string key, byte[] data, int cachedTimeInHours)
        {
            // The expiry is absolute, counted from now. For example, 24 keeps the entry until this
            // time tomorrow, and 0 makes it expire at once.
            return BlobCache.LocalMachine.InsertObject(key, data, DateTimeOffset.Now.AddHours(cachedTimeInHours));
        }
    }
}
