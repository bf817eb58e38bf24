// Stand-in for MvvmCross (MvvmCross.Base): runs an action on the UI thread.
using System;

namespace MvvmCross.Base
{
    public interface IMvxMainThreadDispatcher
    {
        bool RequestMainThreadAction(Action action, bool maskExceptions = true);
    }
}
