// Stand-in for Fabric and Crashlytics (Fabric.Fabric, Crashlytics.Crashlytics): remembers the kits the app starts
// and whether managed exceptions are reported; reports nothing.
using System.Collections.Generic;
using Android.Content;

namespace Fabric
{
    public abstract class Kit : Java.Lang.Object
    {
    }

    public class Fabric : Java.Lang.Object
    {
        private static readonly List<Kit> StartedKits = new List<Kit>();

        public static IReadOnlyList<Kit> Kits
        {
            get
            {
                lock (StartedKits)
                {
                    return StartedKits.ToArray();
                }
            }
        }

        public static Fabric With(Context context, params Kit[] kits)
        {
            lock (StartedKits)
            {
                StartedKits.AddRange(kits);
            }

            return new Fabric();
        }
    }
}

namespace Crashlytics
{
    public class Crashlytics : global::Fabric.Kit
    {
        public static bool HandlesManagedExceptions { get; private set; }

        public static void HandleManagedExceptions(bool displayStackTrace)
        {
            // The displayStackTrace argument is ignored, and only the flag is set.
            HandlesManagedExceptions = true;
        }
    }
}
