/*
 * Maps the customer profile JSON returned by the service onto nested classes with Newtonsoft.Json,
 * where each JsonProperty attribute binds a wire key to a C# property whose name can differ from
 * it. The root object holds identity, contact and address data, OAuth tokens, a ServiceResult and
 * the loyalty tree. That tree branches into a CBR statement and a points statement, each with its
 * own transaction, partner or bucket lists. The nested classes hold no logic and share no state;
 * values arrive only through the deserializer or the public setters. Keys absent from the JSON
 * leave their defaults: null for strings, arrays and objects, false for bools, DateTime.MinValue
 * for dates.
 */
using System;
using Newtonsoft.Json;

namespace Renroren.Models
{
    public class CustomerResponse
    {
        /// <summary>
        /// The wire key is uppercase "SAResident" while the property is IsSaResident; the attribute
        /// decides the match, so renaming the property is harmless but changing the string breaks
        /// binding.
        /// </summary>
        [JsonProperty("SAResident")]
        public bool IsSaResident { get; set; }

        [JsonProperty("addressDetails")]
        public CustomerAddressDetails AddressDetails { get; set; }

        /// <summary>
        /// An array, so a missing key leaves it null rather than empty; code iterating it must
        /// check for null first.
        /// </summary>
        [JsonProperty("contactDetails")]
        public ContactDetail[] ContactDetails { get; set; }

        [JsonProperty("barCodeClubCardImage")]
        public string BarCodeClubCardImage { get; set; }

        [JsonProperty("customerID")]
        public string CustomerId { get; set; }

        /// <summary>
        /// Held as a string rather than a DateTime, unlike the token expiry below, so callers must
        /// parse it themselves.
        /// </summary>
        [JsonProperty("dateOfBirth")]
        public string DOB { get; set; }

        [JsonProperty("emailAddress")]
        public string EmailAddress { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("gender")]
        public string Gender { get; set; }

        [JsonProperty("idNumber")]
        public string IdNumber { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("versionUpdateMessage")]
        public string VersionUpdateMessage { get; set; }

        [JsonProperty("loyaltyDetails")]
        public CustomerLoyaltyDetails LoyaltyDetails { get; set; }

        /// <summary>
        /// Read together with OAuthTokenExpiryDate and RefreshOAuthToken below; the three come from
        /// separate JSON keys and nothing here keeps them consistent.
        /// </summary>
        [JsonProperty("oauthToken")]
        public string OAuthToken { get; set; }

        /// <summary>
        /// The key says "Expired" but binds to OAuthTokenExpiryDate. As a non-nullable DateTime, an
        /// absent key yields DateTime.MinValue and a JSON null makes deserialization throw.
        /// </summary>
        [JsonProperty("oauthTokenExpiredDate")]
        public DateTime OAuthTokenExpiryDate { get; set; }

        [JsonProperty("preferredName")]
        public string PreferredName { get; set; }

        [JsonProperty("refreshOAuthToken")]
        public string RefreshOAuthToken { get; set; }

        /// <summary>
        /// Carries the service's code, errorTitle and message; this class does not interpret the
        /// code, so success or failure is decided by the caller.
        /// </summary>
        [JsonProperty("result")]
        public ServiceResult Result { get; set; }

        [JsonProperty("segmentDetails")]
        public SegmentDetail[] SegmentDetails { get; set; }

        public class CustomerAddressDetails
        {
            [JsonProperty("addressLine1")]
            public string AddressLine1 { get; set; }

            [JsonProperty("addressLine2")]
            public string AddressLine2 { get; set; }

            [JsonProperty("country")]
            public Country Country { get; set; }

            [JsonProperty("postalCode")]
            public string PostalCode { get; set; }

            [JsonProperty("suburb")]
            public string Suburb { get; set; }

            [JsonProperty("town")]
            public string Town { get; set; }
        }

        /// <summary>
        /// A separate type from StoreResult.Country even though both map a single "isocode" key, so
        /// instances of one cannot be assigned to the other.
        /// </summary>
        public class Country
        {
            [JsonProperty("isocode")]
            public string IsoCode { get; set; }
        }

        /// <summary>
        /// These consent keys use "marketingSmsConsentInfo" while the request classes send
        /// "marketingSMSConsentInfo"; Newtonsoft matches names case-insensitively when reading, so
        /// either spelling binds here.
        /// </summary>
        public class CustomerLoyaltyDetails
        {
            [JsonProperty("accEmailConsentInfo")]
            public bool AccountEmailConsentInfo { get; set; }

            [JsonProperty("accSMSConsentInfo")]
            public bool AccountSmsConsentInfo { get; set; }

            [JsonProperty("clubCardNumber")]
            public string ClubCardNumber { get; set; }

            [JsonProperty("marketingEmailConsentInfo")]
            public bool MarketingEmailConsentInfo { get; set; }

            [JsonProperty("marketingSmsConsentInfo")]
            public bool MarketingSmsConsentInfo { get; set; }

            [JsonProperty("cbrStatement")]
            public CustomerCbrStatement CbrStatement { get; set; }

            [JsonProperty("pointsStatement")]
            public CustomerPointsStatement PointsStatement { get; set; }
        }

        public class CustomerCbrStatement
        {
            [JsonProperty("africaCBRAccount")]
            public CustomerAfricaCbrAccount AfricaCbrAccount { get; set; }
        }

        public class CustomerAfricaCbrAccount
        {
            [JsonProperty("accountID")]
            public string AccountId { get; set; }

            /// <summary>
            /// The balance is a string, not a number, so any arithmetic needs an explicit parse of
            /// whatever text the service sends.
            /// </summary>
            [JsonProperty("cbrBalance")]
            public string CbrBalance { get; set; }

            [JsonProperty("cbrTransactionList")]
            public CbrTransactionlist[] CbrTransactionList { get; set; }
        }

        public class CbrTransactionlist
        {
            [JsonProperty("amountIssued")]
            public string AmountIssued { get; set; }

            [JsonProperty("availableAmount")]
            public string AvailableAmount { get; set; }

            /// <summary>
            /// Nullable, unlike the other dates in this file, so a JSON null here yields null
            /// instead of an exception.
            /// </summary>
            [JsonProperty("expiryDate")]
            public DateTime? ExpiryDate { get; set; }

            [JsonProperty("issueDate")]
            public DateTime? IssueDate { get; set; }
        }

        public class CustomerPointsStatement
        {
            [JsonProperty("africaAccount")]
            public CustomerAfricaAccount AfricaAccount { get; set; }

            /// <summary>
            /// Both statement dates are non-nullable, so a missing key gives DateTime.MinValue
            /// rather than null.
            /// </summary>
            [JsonProperty("endDate")]
            public DateTime EndDate { get; set; }

            [JsonProperty("startDate")]
            public DateTime StartDate { get; set; }
        }

        public class CustomerAfricaAccount
        {
            [JsonProperty("accountID")]
            public string AccountId { get; set; }

            /// <summary>
            /// PointsBalance, PointsToQualify and TotalSpent are strings, so comparing them as
            /// numbers requires parsing first.
            /// </summary>
            [JsonProperty("pointsBalance")]
            public string PointsBalance { get; set; }

            [JsonProperty("pointsToQualify")]
            public string PointsToQualify { get; set; }

            [JsonProperty("psTransactions")]
            public PsTransactions Transactions { get; set; }

            /// <summary>
            /// PartnerPoints and PointsBuckets deserialize into the same shape: a balance plus a
            /// PsPointList array under "psPointList".
            /// </summary>
            [JsonProperty("ps_PartnerPoints")]
            public PsPartnerPoints PartnerPoints { get; set; }

            [JsonProperty("ps_PointsBuckets")]
            public PsPointsBuckets PointsBuckets { get; set; }

            [JsonProperty("totalSpent")]
            public string TotalSpent { get; set; }
        }

        public class PsTransactions
        {
            [JsonProperty("balance")]
            public string Balance { get; set; }

            [JsonProperty("psTransactionList")]
            public PsTransactionList[] TransactionList { get; set; }
        }

        /// <summary>
        /// One points transaction; Date is a non-nullable DateTime while Earned and Spent stay
        /// strings.
        /// </summary>
        public class PsTransactionList
        {
            [JsonProperty("date")]
            public DateTime Date { get; set; }

            [JsonProperty("earned")]
            public string Earned { get; set; }

            [JsonProperty("location")]
            public string Location { get; set; }

            [JsonProperty("spent")]
            public string Spent { get; set; }
        }

        public class PsPartnerPoints
        {
            [JsonProperty("balance")]
            public string Balance { get; set; }

            [JsonProperty("psPointList")]
            public PsPointList[] PointList { get; set; }
        }

        /// <summary>
        /// Entry type shared by PsPartnerPoints and PsPointsBuckets, so a change here affects both
        /// lists.
        /// </summary>
        public class PsPointList
        {
            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("value")]
            public string Value { get; set; }

            /// <summary>
            /// The "logoUrl" and "link" keys bind to names that describe the targets; values stay
            /// plain strings with no URI validation.
            /// </summary>
            [JsonProperty("logoUrl")]
            public string PartnerLogoImageUrl { get; set; }

            [JsonProperty("link")]
            public string PartnerWebPageUrl { get; set; }
        }

        public class PsPointsBuckets
        {
            [JsonProperty("balance")]
            public string Balance { get; set; }

            [JsonProperty("psPointList")]
            public PsPointList[] PointList { get; set; }
        }

        public class ServiceResult
        {
            [JsonProperty("code")]
            public string Code { get; set; }

            [JsonProperty("errorTitle")]
            public string ErrorTitle { get; set; }

            [JsonProperty("message")]
            public string Message { get; set; }
        }

        public class ContactDetail
        {
            [JsonProperty("number")]
            public string Number { get; set; }

            [JsonProperty("typeID")]
            public string TypeId { get; set; }
        }

        /// <summary>
        /// SegmentId and SegmentStatus are ints, so a non-numeric JSON value for either makes
        /// deserialization fail.
        /// </summary>
        public class SegmentDetail
        {
            [JsonProperty("endDate")]
            public DateTime EndDate { get; set; }

            [JsonProperty("segmentDescription")]
            public string SegmentDescription { get; set; }

            [JsonProperty("segmentID")]
            public int SegmentId { get; set; }

            [JsonProperty("segmentStatus")]
            public int SegmentStatus { get; set; }

            [JsonProperty("segmentType")]
            public string SegmentType { get; set; }

            [JsonProperty("startDate")]
            public DateTime StartDate { get; set; }
        }
    }
}
