/*
 * Declares part of DebugTrace as an MvvmCross IMvxLog implementation, adding three Trace overloads
 * that take a message as text, a format with arguments, or a delegate.
 */
using System;
using MvvmCross;
using MvvmCross.Logging;

namespace Renroren.Helpers
{
    public partial class DebugTrace : IMvxLog
    {
        public void Trace(MvxLogLevel error, IMvxLog level, string tag, Func<string> message)
        {

        }

        public void Trace(IMvxLog level, string tag, string message)
        {
            
        }

        public void Trace(IMvxLog level, string tag, string message, params object[] args)
        {
        }
    }
}
