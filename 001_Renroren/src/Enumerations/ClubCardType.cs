namespace Renroren.Enumerations
{
    /// <summary>
    /// The kind of ClubCard a customer holds, worked out from the customer's segments.
    /// </summary>
    public enum ClubCardType
    {
        /// <summary>
        /// Not known yet (signed out or before the customer details are loaded).
        /// </summary>
        None,

        /// <summary>
        /// The customer has no ClubCard.
        /// </summary>
        No,

        /// <summary>
        /// ClubCardHelper.GetCardType gives Normal, Gold or Staff from segments. Staff wins when
        /// Gold and Staff both apply.
        /// </summary>
        Normal,

        Gold,

        Staff,

        /// <summary>
        /// The name the Android converters use for <see cref="Gold"/>.
        /// </summary>
        GOLD = Gold
    }
}
