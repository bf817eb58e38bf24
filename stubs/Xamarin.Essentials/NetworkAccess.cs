// Stand-in for Xamarin.Essentials (NetworkAccess): the kinds of network access Connectivity reports.
namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet,
    }
}
