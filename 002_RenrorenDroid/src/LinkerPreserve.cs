using System;
using Akavache.Sqlite3;

namespace Renroren.Droid
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public static class LinkerPreserve
    {
        /// <summary>
        /// The typeof reference keeps SQLitePersistentBlobCache in the linked build; running this
        /// constructor always throws.
        /// </summary>
        static LinkerPreserve()
        {
            // SQLitePersistentBlobCache construction often fails to link due to link.xml being ignored
            throw new Exception(typeof(SQLitePersistentBlobCache).FullName);
        }
    }
}
