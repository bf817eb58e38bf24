// Stand-in for Akavache (BlobCache): the app-wide caches the project uses, each an InMemoryBlobCache.
// Test hook: LocalMachine and InMemory are settable (as in Akavache), so a test can start from an empty cache with
// `BlobCache.LocalMachine = new InMemoryBlobCache();`.
namespace Akavache
{
    public static class BlobCache
    {
        public static IBlobCache LocalMachine { get; set; } = new InMemoryBlobCache();

        public static IBlobCache InMemory { get; set; } = new InMemoryBlobCache();
    }
}
