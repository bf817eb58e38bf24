// Stand-in for Xamarin.Essentials (Share): the share sheet. Nothing leaves the process.
// Test hook: Requests records every ShareTextRequest in order; ClearRequests() empties it.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Share
    {
        private static readonly List<ShareTextRequest> Recorded = new List<ShareTextRequest>();

        public static IReadOnlyList<ShareTextRequest> Requests
        {
            get
            {
                lock (Recorded)
                {
                    return Recorded.ToArray();
                }
            }
        }

        public static Task RequestAsync(ShareTextRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            lock (Recorded)
            {
                Recorded.Add(request);
            }

            return Task.CompletedTask;
        }

        public static void ClearRequests()
        {
            lock (Recorded)
            {
                Recorded.Clear();
            }
        }
    }
}
