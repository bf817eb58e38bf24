using Renroren.Enumerations;

namespace Renroren.Interfaces
{
    /// <summary>
    /// State shared by all view models while the app runs (one instance, registered at start).
    /// </summary>
    public interface ISharedContextHelper
    {
        /// <summary>
        /// The signed-in customer's ClubCard type, shown in the top bar of every page.
        /// </summary>
        ClubCardType ClubCardType { get; set; }
    }
}
