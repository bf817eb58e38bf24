// Stand-in for MvvmCross (MvvmCross.Base): a class whose construction makes it the process-wide Instance of
// TInterface. The last one constructed wins; ClearAllSingletons forgets them all (MvxSetup.Reset calls it).
using System;
using System.Collections.Generic;

namespace MvvmCross.Base
{
    public abstract class MvxSingleton
    {
        private static readonly List<Action> Clearers = new List<Action>();

        protected static void RegisterClearer(Action clear)
        {
            lock (Clearers)
            {
                Clearers.Add(clear);
            }
        }

        public static void ClearAllSingletons()
        {
            Action[] clearers;
            lock (Clearers)
            {
                clearers = Clearers.ToArray();
            }
            foreach (var clear in clearers)
            {
                clear();
            }
        }
    }

    public abstract class MvxSingleton<TInterface> : MvxSingleton where TInterface : class
    {
        static MvxSingleton()
        {
            RegisterClearer(() => Instance = null);
        }

        protected MvxSingleton()
        {
            Instance = this as TInterface
                ?? throw new InvalidOperationException($"{GetType().Name} does not implement {typeof(TInterface).Name}");
        }

        public static TInterface Instance { get; private set; }
    }
}
