// Stand-in for MvvmCross (MvvmCross.Plugin.ResxLocalization): text provider over a .resx ResourceManager. The project
// only imports the namespace.
using System.Resources;
using MvvmCross.Localization;

namespace MvvmCross.Plugin.ResxLocalization
{
    public class MvxResxTextProvider : IMvxTextProvider
    {
        private readonly ResourceManager _resourceManager;

        public MvxResxTextProvider(ResourceManager resourceManager)
        {
            _resourceManager = resourceManager;
        }

        public string GetText(string namespaceKey, string typeKey, string name) => _resourceManager.GetString(name);
    }
}
