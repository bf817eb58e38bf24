// Stand-in for MvvmCross (MvvmCross.Base): a class whose construction makes it the process-wide Instance of
// TInterface. The last one constructed wins.
using System;

namespace MvvmCross.Base
{
    public abstract class MvxSingleton<TInterface> where TInterface : class
    {
        protected MvxSingleton()
        {
            Instance = this as TInterface
                ?? throw new InvalidOperationException($"{GetType().Name} does not implement {typeof(TInterface).Name}");
        }

        public static TInterface Instance { get; private set; }
    }
}
