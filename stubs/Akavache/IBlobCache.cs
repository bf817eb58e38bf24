// Stand-in for Akavache (IBlobCache): a key/value cache. The project reads and writes it through JsonSerializationMixin;
// the only member it calls on the cache itself is Flush().
using System.Reactive;

namespace Akavache
{
    public interface IBlobCache
    {
        /// <summary>
        /// Writes pending changes out; the in-memory stand-in has nothing to write.
        /// </summary>
        CacheResult<Unit> Flush();
    }
}
