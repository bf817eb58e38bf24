using System;

namespace Renroren.Helpers
{
    /// <summary>
    /// The clock the app reads. Tests may replace the functions to fix the time.
    /// </summary>
    public static class SystemTime
    {
        public static Func<DateTime> Now = () => DateTime.Now;

        public static Func<DateTime> UtcNow = () => DateTime.UtcNow;

        /// <summary>
        /// Today is built on Now, so replacing Now also moves Today. UtcNow is separate.
        /// </summary>
        public static Func<DateTime> Today = () => Now().Date;
    }
}
