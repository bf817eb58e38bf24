// Stand-in for Akavache.Sqlite3 (SQLitePersistentBlobCache): the app only names the type (typeof in LinkerPreserve),
// so it is the in-memory cache under the SQLite cache's name; nothing is written to disk.
namespace Akavache.Sqlite3
{
    public class SQLitePersistentBlobCache : InMemoryBlobCache
    {
    }
}
