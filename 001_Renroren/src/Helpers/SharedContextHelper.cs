/*
 * Holds one settable ClubCardType in memory, behind ISharedContextHelper.
 */
using Renroren.Enumerations;
using Renroren.Interfaces;

namespace Renroren.Helpers
{
    public class SharedContextHelper : ISharedContextHelper
    {
        public ClubCardType ClubCardType { get; set; }
    }
}
