using System;

namespace Renroren.Helpers
{
    /// <summary>
    /// The clock the app reads. Tests may replace the functions to fix the time and call <see cref="Reset"/> afterwards.
    /// </summary>
    public static class SystemTime
    {
        public static Func<DateTime> Now = () => DateTime.Now;

        public static Func<DateTime> UtcNow = () => DateTime.UtcNow;

        public static Func<DateTime> Today = () => Now().Date;

        public static void Reset()
        {
            Now = () => DateTime.Now;
            UtcNow = () => DateTime.UtcNow;
            Today = () => Now().Date;
        }
    }
}
