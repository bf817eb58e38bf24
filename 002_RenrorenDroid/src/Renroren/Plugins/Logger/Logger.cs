using Android.Util;

namespace Renroren.Plugins.Logger
{
    /// <summary>
    /// Writes a message to the device log under the app's tag, at the level of its <see cref="LogMessageType"/>.
    /// </summary>
    public class Logger
    {
        private const string Tag = "Renroren";

        public void LogMessage(string message, LogMessageType messageType)
        {
            switch (messageType)
            {
                case LogMessageType.Error:
                    Log.Error(Tag, message);
                    break;
                case LogMessageType.Warning:
                    Log.Warn(Tag, message);
                    break;
                default:
                    Log.Info(Tag, message);
                    break;
            }
        }
    }
}
