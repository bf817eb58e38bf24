// Stand-in for MvvmCross (MvvmCross.Logging): a log. Its members have default implementations (that log nothing)
// because the project's DebugTrace implements IMvxLog without implementing any of them.
using System;

namespace MvvmCross.Logging
{
    public interface IMvxLog
    {
        bool Log(MvxLogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters)
            => false;

        bool IsLogLevelEnabled(MvxLogLevel logLevel) => false;
    }
}
