namespace Renroren.Enumerations
{
    /// <summary>
    /// The registration path a new customer follows.
    /// </summary>
    public enum RegistrationType
    {
        /// <summary>
        /// This is the zero value, so an unset field reads as Unknown rather than as a real path.
        /// </summary>
        Unknown,

        /// <summary>
        /// Already holds a ClubCard.
        /// </summary>
        ClubCardMember,

        /// <summary>
        /// No ClubCard yet, South African resident.
        /// </summary>
        NonClubCardMember,

        /// <summary>
        /// No ClubCard yet, not a South African resident.
        /// </summary>
        NonClubCardMemberNonSA
    }
}
