// Stand-in for MvvmCross (MvvmCross.Localization): text lookup interface. The project only imports the namespace.
namespace MvvmCross.Localization
{
    public interface IMvxTextProvider
    {
        string GetText(string namespaceKey, string typeKey, string name);
    }
}
