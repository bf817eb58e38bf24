// Stand-in for MvvmCross (MvvmCross.Logging): hands out logs.
using System;

namespace MvvmCross.Logging
{
    public interface IMvxLogProvider
    {
        IMvxLog GetLogFor(Type type);

        IMvxLog GetLogFor(string name);
    }
}
