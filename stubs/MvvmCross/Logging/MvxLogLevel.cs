// Stand-in for MvvmCross (MvvmCross.Logging): log levels.
namespace MvvmCross.Logging
{
    public enum MvxLogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }
}
