// Stand-in for MvvmCross (MvvmCross.Mvx): static access to the current IoC provider.
// MvxSetup sets a new provider each time it initializes (tests start fresh that way).
using MvvmCross.IoC;

namespace MvvmCross
{
    public static class Mvx
    {
        public static IMvxIoCProvider IoCProvider { get; set; }
    }
}
