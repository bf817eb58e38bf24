// Stand-in for MvvmCross (MvvmCross.Base): main-thread dispatcher that runs the action inline on the calling thread
// (the core knows no UI thread; the Android part's dispatcher posts to the device's main thread). With maskExceptions, as in MvvmCross, an exception is caught and traced, not thrown.
// Constructing it makes it MvxSingleton<IMvxMainThreadDispatcher>.Instance. The Android part may derive from it.
using System;
using System.Diagnostics;

namespace MvvmCross.Base
{
    /// <summary>
    /// Concrete here; MvvmCross declares it abstract, leaving dispatch to platforms.
    /// </summary>
    public class MvxMainThreadDispatcher : MvxSingleton<IMvxMainThreadDispatcher>, IMvxMainThreadDispatcher
    {
        public virtual bool RequestMainThreadAction(Action action, bool maskExceptions = true)
        {
            if (!maskExceptions)
            {
                action();
                return true;
            }
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MvxMainThreadDispatcher: masked exception: {ex}");
            }
            return true;
        }
    }
}
