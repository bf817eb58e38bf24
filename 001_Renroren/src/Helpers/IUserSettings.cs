using System;
using System.Collections.Generic;
using Renroren.Enumerations;
using Renroren.Models.Pharmacy;

namespace Renroren.Helpers
{
    /// <summary>
    /// What the app keeps on the device between runs: the session tokens, the signed-in customer's details,
    /// values handed between pages and the user's app settings.
    /// </summary>
    public interface IUserSettings
    {
        #region Session

        /// <summary>
        /// The OAuth access token of the signed-in user (kept in secure storage).
        /// </summary>
        string AccessTokenSecure { get; }

        /// <summary>
        /// The OAuth refresh token (kept in secure storage); present while a session exists.
        /// </summary>
        string RefreshTokenSecure { get; }

        /// <summary>
        /// When the access token expires (UTC).
        /// </summary>
        DateTime? AccessTokenExpiry { get; }

        /// <summary>
        /// A session exists: a refresh token is stored.
        /// </summary>
        bool IsSoftLoggedIn { get; }

        /// <summary>
        /// An access token is stored and has not expired.
        /// </summary>
        bool IsHardLoggedIn { get; }

        /// <summary>
        /// Stores a new token; it expires <paramref name="expiresIn"/> seconds from now.
        /// </summary>
        void UpdateAccessToken(string accessToken, int expiresIn, string refreshToken);

        /// <summary>
        /// Stores a new token that expires at <paramref name="expiryDate"/>.
        /// </summary>
        void UpdateAccessToken(string accessToken, DateTime expiryDate, string refreshToken);

        /// <summary>
        /// Forgets the signed-in user: tokens, password, customer, ClubCard, pharmacy and medical aid details.
        /// The app settings (remember me, shake, biometric sign-in, walkthrough, tutorial), the username when remember
        /// me is set, and the virtual ClubCard the start screen shows (full name, barcode, virtual card type) stay.
        /// </summary>
        void Clear();

        #endregion

        #region Sign in

        /// <summary>
        /// Clear keeps this value when RememberMe is true and removes it otherwise.
        /// </summary>
        string Username { get; set; }

        /// <summary>
        /// The password of the last sign-in or registration (kept in secure storage).
        /// </summary>
        string Password { get; set; }

        /// <summary>
        /// This defaults to false. Clear reads it, so set it before clearing if the username should
        /// stay.
        /// </summary>
        bool RememberMe { get; set; }

        #endregion

        #region Customer

        string HybrisId { get; set; }

        string FirstName { get; set; }

        string LastName { get; set; }

        /// <summary>
        /// Clear keeps this, because the virtual ClubCard on the start screen still shows it after
        /// sign-out.
        /// </summary>
        string FullName { get; set; }

        /// <summary>
        /// The customer's email address; when none was stored, the one in <see cref="CustomerDetailsResponseString"/>.
        /// </summary>
        string EmailAddress { get; set; }

        /// <summary>
        /// The email address the push notification contact is registered with; <see cref="EmailAddress"/> when none was stored.
        /// </summary>
        string EverlyticEmailAddress { get; set; }

        string IdNumber { get; set; }

        /// <summary>
        /// This is null when nothing is stored. Setting null removes the stored value.
        /// </summary>
        DateTime? DateOfBirth { get; set; }

        /// <summary>
        /// The last customer details received, as JSON (shown while fresh ones load).
        /// </summary>
        string CustomerDetailsResponseString { get; set; }

        string CashbackSummary { get; set; }

        string MarketingSummary { get; set; }

        string ShowVersionUpdateMessage { get; set; }

        #endregion

        #region ClubCard

        /// <summary>
        /// This is false when nothing is stored or after Clear.
        /// </summary>
        bool HasClubCard { get; set; }

        string ClubCardNumber { get; set; }

        /// <summary>
        /// The ClubCard barcode image, base64.
        /// </summary>
        string ClubCardBarcode { get; set; }

        /// <summary>
        /// This is None when nothing is stored or after Clear.
        /// </summary>
        ClubCardType ClubCardType { get; set; }

        /// <summary>
        /// Clear keeps this, unlike ClubCardType.
        /// </summary>
        ClubCardType VirtualClubCardType { get; set; }

        ClubCardAttribute ClubCardAttributeType { get; set; }

        /// <summary>
        /// This is 0 when nothing is stored or the stored value is unreadable.
        /// </summary>
        int ClubCardPoints { get; set; }

        /// <summary>
        /// This is 0 when nothing is stored or the stored value is unreadable.
        /// </summary>
        decimal CashbackRewardsCashback { get; set; }

        decimal CashbackRewardsEquivalentCashback { get; set; }

        DateTime? EquivalentCashbackAvailableOn { get; set; }

        string DoublePointsMessage { get; set; }

        #endregion

        #region Pharmacy

        /// <summary>
        /// This is Unknown when nothing is stored or after Clear.
        /// </summary>
        PharmacyRegistrationStatus PharmacyRegistrationStatus { get; set; }

        string MarconiId { get; set; }

        string MedicalAidName { get; set; }

        string MedicalAidNumber { get; set; }

        /// <summary>
        /// This is null when nothing is stored. Setting null removes the stored value.
        /// </summary>
        int? MedicalAidDependentCode { get; set; }

        string DependentMedicalAidName { get; set; }

        string DependentMedicalAidNumber { get; set; }

        /// <summary>
        /// This is null when nothing is stored. Setting null removes the stored value.
        /// </summary>
        int? DependentMedicalAidDependentCode { get; set; }

        /// <summary>
        /// The script items a repeat was ordered for.
        /// </summary>
        List<SubmitScriptRecord> SubmitScriptsData { get; set; }

        /// <summary>
        /// The last store search results, as JSON (shown when offline).
        /// </summary>
        string StoreName { get; set; }

        #endregion

        #region Shopping and notifications

        string ShoppingCategoryResponseString { get; set; }

        /// <summary>
        /// Page the home page opens next ("Club Card", "Shop Online"), set by a notification link.
        /// </summary>
        string NavigateToClubCardScreen { get; set; }

        string PushDeviceIdiOS { get; set; }

        string PushSubscriptionIdiOS { get; set; }

        #endregion

        #region App settings

        /// <summary>
        /// This defaults to true, and Clear keeps it.
        /// </summary>
        bool AllowShakeForClubCard { get; set; }

        /// <summary>
        /// This defaults to false, and Clear keeps it.
        /// </summary>
        bool EnableBiometricLoginForUser { get; set; }

        bool HasSeenTutorialOverlay { get; set; }

        /// <summary>
        /// This defaults to true, and Clear keeps it.
        /// </summary>
        bool MustShowWalkthrough { get; set; }

        #endregion
    }
}
