using MvvmCross.ViewModels;

namespace Renroren.PresentationHints
{
    /// <summary>
    /// Asks the platform to open the device settings of the app (e.g. to allow location access).
    /// </summary>
    public class SettingsPresentationHint : MvxPresentationHint
    {
    }
}
