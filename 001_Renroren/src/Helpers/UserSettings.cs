/*
 * Keeps every setting as a string in the app settings, under a key equal to the property's name:
 * the typed helpers at the end take that key through CallerMemberName and convert with the
 * invariant culture. The access token, refresh token and password live in ISecureStorage instead.
 * UpdateAccessToken writes both tokens and the UTC expiry that IsHardLoggedIn compares with
 * SystemTime.UtcNow. Clear removes the secure values and every key in ClearedKeys, so those
 * properties read back their defaults.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Plugin.Settings;
using Renroren.Enumerations;
using Renroren.Interfaces;
using Renroren.Models;
using Renroren.Models.Pharmacy;

namespace Renroren.Helpers
{
    /// <summary>
    /// <see cref="IUserSettings"/> kept in the app settings (Plugin.Settings), one key a property, with the
    /// tokens and the password in the platform's <see cref="ISecureStorage"/>.
    /// </summary>
    public class UserSettings : IUserSettings
    {
        /// <summary>
        /// Keys in secure storage, not the app settings; Clear removes all three.
        /// </summary>
        private const string AccessTokenKey = "AccessToken";
        private const string RefreshTokenKey = "RefreshToken";
        private const string PasswordKey = "Password";

        /// <summary>
        /// The keys <see cref="Clear"/> removes: everything about the signed-in user. The device owner's choices
        /// (remember me, shake, biometric sign-in, walkthrough, tutorial) and the virtual ClubCard the start screen shows
        /// (full name, barcode, virtual card type) are not in the list and stay.
        /// </summary>
        private static readonly string[] ClearedKeys =
        {
            nameof(AccessTokenExpiry),
            nameof(Username),
            nameof(HybrisId),
            nameof(FirstName),
            nameof(LastName),
            nameof(EmailAddress),
            nameof(EverlyticEmailAddress),
            nameof(IdNumber),
            nameof(DateOfBirth),
            nameof(CustomerDetailsResponseString),
            nameof(CashbackSummary),
            nameof(MarketingSummary),
            nameof(ShowVersionUpdateMessage),
            nameof(HasClubCard),
            nameof(ClubCardNumber),
            nameof(ClubCardType),
            nameof(ClubCardAttributeType),
            nameof(ClubCardPoints),
            nameof(CashbackRewardsCashback),
            nameof(CashbackRewardsEquivalentCashback),
            nameof(EquivalentCashbackAvailableOn),
            nameof(DoublePointsMessage),
            nameof(PharmacyRegistrationStatus),
            nameof(MarconiId),
            nameof(MedicalAidName),
            nameof(MedicalAidNumber),
            nameof(MedicalAidDependentCode),
            nameof(DependentMedicalAidName),
            nameof(DependentMedicalAidNumber),
            nameof(DependentMedicalAidDependentCode),
            nameof(SubmitScriptsData),
            nameof(StoreName),
            nameof(ShoppingCategoryResponseString),
            nameof(NavigateToClubCardScreen),
            nameof(PushDeviceIdiOS),
            nameof(PushSubscriptionIdiOS)
        };

        /// <summary>
        /// Holds the tokens and the password; every secure read goes to it, with nothing cached
        /// here.
        /// </summary>
        private readonly ISecureStorage _secureStorage;

        public UserSettings(ISecureStorage secureStorage)
        {
            _secureStorage = secureStorage;
        }

        #region Session

        public string AccessTokenSecure => _secureStorage.GetValue(AccessTokenKey);

        public string RefreshTokenSecure => _secureStorage.GetValue(RefreshTokenKey);

        /// <summary>
        /// Only UpdateAccessToken writes this key, passing the name explicitly so that it matches
        /// the key read here.
        /// </summary>
        public DateTime? AccessTokenExpiry => GetDateTime();

        /// <summary>
        /// Only the refresh token's presence counts, so an expired access token still leaves a soft
        /// session.
        /// </summary>
        public bool IsSoftLoggedIn => !string.IsNullOrEmpty(RefreshTokenSecure);

        /// <summary>
        /// The expiry must be strictly later than now: expiry 10:00:00 UTC read at 10:00:00 UTC
        /// gives false. A missing or unparsable expiry also gives false.
        /// </summary>
        public bool IsHardLoggedIn => !string.IsNullOrEmpty(AccessTokenSecure)
                                      && AccessTokenExpiry.HasValue
                                      && AccessTokenExpiry.Value > SystemTime.UtcNow();

        public void UpdateAccessToken(string accessToken, int expiresIn, string refreshToken)
        {
            // expiresIn is seconds from now in UTC: 3600 at 08:00 UTC stores an expiry of 09:00
            // UTC.
            UpdateAccessToken(accessToken, SystemTime.UtcNow().AddSeconds(expiresIn), refreshToken);
        }

        public void UpdateAccessToken(string accessToken, DateTime expiryDate, string refreshToken)
        {
            // A Local time is converted to UTC, while a UTC or Unspecified time keeps its clock
            // value and is only marked UTC: Unspecified 12:00 is stored as 12:00 UTC.
            var expiryUtc = expiryDate.Kind == DateTimeKind.Local
                ? expiryDate.ToUniversalTime()
                : DateTime.SpecifyKind(expiryDate, DateTimeKind.Utc);

            _secureStorage.SetValue(AccessTokenKey, accessToken);
            _secureStorage.SetValue(RefreshTokenKey, refreshToken);
            // The key is given explicitly because CallerMemberName here would supply
            // "UpdateAccessToken".
            SetDateTime(expiryUtc, nameof(AccessTokenExpiry));
        }

        public void Clear()
        {
            // The secure values are outside ClearedKeys, so they are removed one by one.
            _secureStorage.Remove(AccessTokenKey);
            _secureStorage.Remove(RefreshTokenKey);
            _secureStorage.Remove(PasswordKey);

            foreach (var key in ClearedKeys)
            {
                // RememberMe is not in ClearedKeys, so its value stays the same for the whole loop
                // and decides whether the username survives.
                if (key == nameof(Username) && RememberMe)
                {
                    continue;
                }

                // Each listed key is a property name, so afterwards that property reads its
                // getter's default: null, false, 0, an empty list, None or Unknown.
                CrossSettings.Current.AddOrUpdateValue(key, null);
            }
        }

        #endregion

        #region Sign in

        public string Username
        {
            // The key is "Username", taken from this property's name.
            get => GetString();
            set => SetString(value);
        }

        public string Password
        {
            get => _secureStorage.GetValue(PasswordKey);
            set => _secureStorage.SetValue(PasswordKey, value);
        }

        public bool RememberMe
        {
            // A missing or unparsable value reads as false.
            get => GetBool(false);
            set => SetBool(value);
        }

        #endregion

        #region Customer

        public string HybrisId
        {
            get => GetString();
            set => SetString(value);
        }

        public string FirstName
        {
            get => GetString();
            set => SetString(value);
        }

        public string LastName
        {
            get => GetString();
            set => SetString(value);
        }

        public string FullName
        {
            get => GetString();
            set => SetString(value);
        }

        public string EmailAddress
        {
            // Without a stored address, it is read from the cached customer JSON on each call and
            // not written back.
            get => GetString() ?? EmailAddressOfStoredCustomer();
            set => SetString(value);
        }

        public string EverlyticEmailAddress
        {
            // Falls back through EmailAddress, so the chain is this key, then the email key, then
            // the cached customer JSON.
            get => GetString() ?? EmailAddress;
            set => SetString(value);
        }

        public string IdNumber
        {
            get => GetString();
            set => SetString(value);
        }

        public DateTime? DateOfBirth
        {
            // Stored in the round-trip format and parsed back with its kind, so a UTC value reads
            // back as UTC.
            get => GetDateTime();
            set => SetDateTime(value);
        }

        public string CustomerDetailsResponseString
        {
            get => GetString();
            set => SetString(value);
        }

        public string CashbackSummary
        {
            get => GetString();
            set => SetString(value);
        }

        public string MarketingSummary
        {
            get => GetString();
            set => SetString(value);
        }

        public string ShowVersionUpdateMessage
        {
            get => GetString();
            set => SetString(value);
        }

        #endregion

        #region ClubCard

        public bool HasClubCard
        {
            get => GetBool(false);
            set => SetBool(value);
        }

        public string ClubCardNumber
        {
            get => GetString();
            set => SetString(value);
        }

        public string ClubCardBarcode
        {
            get => GetString();
            set => SetString(value);
        }

        public ClubCardType ClubCardType
        {
            // Stored by name and parsed back case-sensitively; a missing or unknown name reads as
            // None.
            get => GetEnum(ClubCardType.None);
            set => SetString(value.ToString());
        }

        public ClubCardType VirtualClubCardType
        {
            // Not in ClearedKeys, so it survives Clear for the start screen.
            get => GetEnum(ClubCardType.None);
            set => SetString(value.ToString());
        }

        public ClubCardAttribute ClubCardAttributeType
        {
            get => GetEnum(ClubCardAttribute.None);
            set => SetString(value.ToString());
        }

        public int ClubCardPoints
        {
            // A missing or unparsable value reads as 0, not null.
            get => GetInt() ?? 0;
            set => SetInt(value);
        }

        public decimal CashbackRewardsCashback
        {
            // A missing value reads as 0; e.g. 12.5 is stored as "12.5" and read back as 12.5.
            get => GetDecimal();
            set => SetDecimal(value);
        }

        public decimal CashbackRewardsEquivalentCashback
        {
            get => GetDecimal();
            set => SetDecimal(value);
        }

        public DateTime? EquivalentCashbackAvailableOn
        {
            get => GetDateTime();
            set => SetDateTime(value);
        }

        public string DoublePointsMessage
        {
            get => GetString();
            set => SetString(value);
        }

        #endregion

        #region Pharmacy

        public PharmacyRegistrationStatus PharmacyRegistrationStatus
        {
            // Missing, which includes the state after Clear, reads as Unknown, the status that
            // means the patient details must be fetched.
            get => GetEnum(PharmacyRegistrationStatus.Unknown);
            set => SetString(value.ToString());
        }

        public string MarconiId
        {
            get => GetString();
            set => SetString(value);
        }

        public string MedicalAidName
        {
            get => GetString();
            set => SetString(value);
        }

        public string MedicalAidNumber
        {
            get => GetString();
            set => SetString(value);
        }

        public int? MedicalAidDependentCode
        {
            // Nullable, so "no dependent code" stays distinct from 0: writing null removes the
            // key.
            get => GetInt();
            set => SetInt(value);
        }

        public string DependentMedicalAidName
        {
            get => GetString();
            set => SetString(value);
        }

        public string DependentMedicalAidNumber
        {
            get => GetString();
            set => SetString(value);
        }

        public int? DependentMedicalAidDependentCode
        {
            get => GetInt();
            set => SetInt(value);
        }

        public List<SubmitScriptRecord> SubmitScriptsData
        {
            get
            {
                // Each read deserializes a new list, so changes made to a returned list are not
                // stored until the list is assigned back.
                var json = GetString();
                // No key gives an empty list, and so does stored JSON "null", which deserializes
                // to null.
                return string.IsNullOrEmpty(json)
                    ? new List<SubmitScriptRecord>()
                    : JsonConvert.DeserializeObject<List<SubmitScriptRecord>>(json) ?? new List<SubmitScriptRecord>();
            }
            // Assigning null removes the key, and the next read gives an empty list.
            set => SetString(value == null ? null : JsonConvert.SerializeObject(value));
        }

        public string StoreName
        {
            get => GetString();
            set => SetString(value);
        }

        #endregion

        #region Shopping and notifications

        public string ShoppingCategoryResponseString
        {
            get => GetString();
            set => SetString(value);
        }

        public string NavigateToClubCardScreen
        {
            get => GetString();
            set => SetString(value);
        }

        public string PushDeviceIdiOS
        {
            get => GetString();
            set => SetString(value);
        }

        public string PushSubscriptionIdiOS
        {
            get => GetString();
            set => SetString(value);
        }

        #endregion

        #region App settings

        public bool AllowShakeForClubCard
        {
            // Defaults to true, and Clear leaves it alone.
            get => GetBool(true);
            set => SetBool(value);
        }

        public bool EnableBiometricLoginForUser
        {
            get => GetBool(false);
            set => SetBool(value);
        }

        public bool HasSeenTutorialOverlay
        {
            get => GetBool(false);
            set => SetBool(value);
        }

        public bool MustShowWalkthrough
        {
            get => GetBool(true);
            // Defaults to true until set, so a fresh install shows the walkthrough.
            set => SetBool(value);
        }

        #endregion

        #region Storage

        private string EmailAddressOfStoredCustomer()
        {
            // Reads through the property, so the key is CustomerDetailsResponseString and not this
            // method's name.
            var json = CustomerDetailsResponseString;
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }

            try
            {
                // JSON that fails to parse gives null instead of an exception, so the EmailAddress
                // getter does not throw on bad cached data.
                return JsonConvert.DeserializeObject<CustomerResponse>(json)?.EmailAddress;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static string GetString([CallerMemberName] string key = null)
        {
            // The key defaults to the calling property's name; callers that pass one, such as the
            // typed helpers, use theirs.
            return CrossSettings.Current.GetValueOrDefault(key, (string)null);
        }

        private static void SetString(string value, [CallerMemberName] string key = null)
        {
            // A null value removes the key.
            CrossSettings.Current.AddOrUpdateValue(key, value);
        }

        private static bool GetBool(bool defaultValue, [CallerMemberName] string key = null)
        {
            // bool.TryParse ignores case, so "True" and "true" both read as true.
            return bool.TryParse(GetString(key), out var value) ? value : defaultValue;
        }

        private static void SetBool(bool value, [CallerMemberName] string key = null)
        {
            // Writes "True" or "False", which GetBool parses back.
            SetString(value.ToString(CultureInfo.InvariantCulture), key);
        }

        private static int? GetInt([CallerMemberName] string key = null)
        {
            // Only plain integers parse: "1,250" or "12.5" give null.
            return int.TryParse(GetString(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : (int?)null;
        }

        private static void SetInt(int? value, [CallerMemberName] string key = null)
        {
            SetString(value?.ToString(CultureInfo.InvariantCulture), key);
        }

        private static decimal GetDecimal([CallerMemberName] string key = null)
        {
            // A missing or unparsable value gives 0.
            return decimal.TryParse(GetString(key), NumberStyles.Number, CultureInfo.InvariantCulture, out var value) ? value : 0m;
        }

        private static void SetDecimal(decimal value, [CallerMemberName] string key = null)
        {
            SetString(value.ToString(CultureInfo.InvariantCulture), key);
        }

        private static DateTime? GetDateTime([CallerMemberName] string key = null)
        {
            // RoundtripKind keeps the offset information, so a value written with a trailing Z
            // reads back with Kind Utc.
            return DateTime.TryParse(GetString(key), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var value)
                ? value
                : (DateTime?)null;
        }

        private static void SetDateTime(DateTime? value, [CallerMemberName] string key = null)
        {
            // "o" is the round-trip format, which GetDateTime parses back without loss; null
            // removes the key.
            SetString(value?.ToString("o", CultureInfo.InvariantCulture), key);
        }

        private static TEnum GetEnum<TEnum>(TEnum defaultValue, [CallerMemberName] string key = null) where TEnum : struct
        {
            // Uses the case-sensitive Enum.TryParse; a missing key gives null text, which fails to
            // parse and yields the default.
            return Enum.TryParse(GetString(key), out TEnum value) ? value : defaultValue;
        }

        #endregion
    }
}
