/*
 * Levels that the logger maps to the Android error, warn and info logs.
 */
namespace Renroren.Plugins.Logger
{
    public enum LogMessageType
    {
        Info,
        Warning,
        Error
    }
}
