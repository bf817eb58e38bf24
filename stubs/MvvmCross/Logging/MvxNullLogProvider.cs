// Stand-in for MvvmCross (MvvmCross.Logging): log provider whose logs write nothing (MvxSetup registers it).
using System;

namespace MvvmCross.Logging
{
    public class MvxNullLogProvider : IMvxLogProvider
    {
        private static readonly IMvxLog NullLog = new MvxNullLog();

        public IMvxLog GetLogFor(Type type) => NullLog;

        public IMvxLog GetLogFor(string name) => NullLog;

        private sealed class MvxNullLog : IMvxLog
        {
        }
    }
}
