namespace Renroren.Enumerations
{
    /// <summary>
    /// Extra membership shown on the ClubCard, worked out from the customer's segments.
    /// </summary>
    public enum ClubCardAttribute
    {
        /// <summary>
        /// ClubCardHelper.GetCardAttribute returns only None, SeniorsClub, BabyClub or BodyShop.
        /// </summary>
        None,
        SeniorsClub,
        BabyClub,
        BodyShop,
        EQUITY,
        BONUS,
        SINGLE_USE_VOUCHER
    }
}
