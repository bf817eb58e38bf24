// Stand-in for Xamarin.Essentials (Connectivity): the device's network state.
// Test hook: NetworkAccess is settable (default Internet), e.g. `Connectivity.NetworkAccess = NetworkAccess.None;`.
namespace Xamarin.Essentials
{
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }
}
