// Stand-in for MvvmCross (MvvmCross.Logging): the format-string log helpers the project calls (log.Trace("{0}", x)).
using System;

namespace MvvmCross.Logging
{
    public static class MvxLogExtensions
    {
        public static void Trace(this IMvxLog log, string message, params object[] args)
            => log.Log(MvxLogLevel.Trace, () => args == null || args.Length == 0 ? message : string.Format(message, args));
    }
}
