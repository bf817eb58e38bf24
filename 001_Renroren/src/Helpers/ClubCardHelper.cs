/*
 * Maps a customer's club-card flag and segment list to a card type and a single card attribute by
 * checking for fixed segment IDs. Both methods accept a null segment list and then fall back to
 * the flag-based or None result.
 */
using System.Collections.Generic;
using System.Linq;
using Renroren.Enumerations;
using static Renroren.Models.CustomerResponse;

namespace Renroren.Helpers
{
    public static class ClubCardHelper
    {
        public static ClubCardType GetCardType(bool hasClubCard, IList<SegmentDetail> segmentDetails)
        {
            var type = hasClubCard ? ClubCardType.Normal : ClubCardType.No;

            if (segmentDetails != null)
            {
                if (segmentDetails.Any(s => s.SegmentId == 100011))
                {
                    type = ClubCardType.Gold;
                }

                // Staff is checked after Gold, so a list holding both IDs yields Staff; either ID
                // overrides the flag, even when hasClubCard is false.
                if (segmentDetails.Any(s => s.SegmentId == 100013))
                {
                    type = ClubCardType.Staff;
                }
            }
            return type;
        }

        public static ClubCardAttribute GetCardAttribute(IList<SegmentDetail> segmentDetails)
        {
            if (segmentDetails != null)
            {
                // Checks run in priority order and return on the first hit, so a list with both
                // 100007 and 100020 gives SeniorsClub.
                if (segmentDetails.Any(s => s.SegmentId == 100007))
                {
                    return ClubCardAttribute.SeniorsClub;
                }

                if (segmentDetails.Any(s => s.SegmentId == 100020))
                {
                    return ClubCardAttribute.BabyClub;
                }

                if (segmentDetails.Any(s => s.SegmentId == 100042))
                {
                    return ClubCardAttribute.BodyShop;
                }
            }

            return ClubCardAttribute.None;
        }
    }
}
