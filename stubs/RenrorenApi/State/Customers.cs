// Stand-in for the retailer's REST API: customer-side state (OAuth clients and tokens, online users, ClubCards).
using System;
using System.Collections.Generic;

namespace RenrorenApi.State
{
    /// <summary>
    /// Plain settable records for OAuth clients and tokens, online users with their addresses,
    /// saved billers, shopping lists and cart, and ClubCards with points, partner points,
    /// transactions and cashback. Every list, and a user's Address, starts as a new empty object,
    /// so items can be added without first creating it. Write-only setters such as ModifiedDaysAgo,
    /// DaysAgo, IssuedDaysAgo and ExpiresInDays set a date relative to today. TotalSpent starts as
    /// the string "0.00".
    /// </summary>
    public class Client
    {
        public string Id { get; set; }

        public string Secret { get; set; }
    }

    public class Token
    {
        public string Value { get; set; }

        /// <summary>"access" or "refresh".</summary>
        public string Kind { get; set; }

        public string ClientId { get; set; }

        /// <summary>Customer id of the user the token is for; null for a client (client_credentials) token.</summary>
        public string CustomerId { get; set; }

        public DateTime ExpiresAt { get; set; }
    }

    public class Address
    {
        public string Line1 { get; set; }

        public string Line2 { get; set; }

        public string Suburb { get; set; }

        public string Town { get; set; }

        public string PostalCode { get; set; }

        public string Country { get; set; }
    }

    public class User
    {
        public string CustomerId { get; set; }

        public string Email { get; set; }

        public string Password { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        /// <summary>"1" male, "2" female, "0" unknown.</summary>
        public string Gender { get; set; }

        public bool SaResident { get; set; }

        public string IdNumber { get; set; }

        /// <summary>yyyy-MM-dd</summary>
        public string DateOfBirth { get; set; }

        public string CellNumber { get; set; }

        public Address Address { get; set; } = new Address();

        public bool AccountEmailConsent { get; set; }

        public bool AccountSmsConsent { get; set; }

        public bool MarketingEmailConsent { get; set; }

        public bool MarketingSmsConsent { get; set; }

        public string ClubCardNumber { get; set; }

        public bool DealsTermsAccepted { get; set; }

        public string AppVersion { get; set; }

        public string DeviceToken { get; set; }

        public List<SavedBiller> SavedBillers { get; set; } = new List<SavedBiller>();

        public List<ShoppingList> ShoppingLists { get; set; } = new List<ShoppingList>();

        public List<ListItem> Cart { get; set; } = new List<ListItem>();
    }

    public class SavedBiller
    {
        /// <summary>BILLPAYMENT, PREPAIDELECTRICITY, TRAFFICFINES or DSTV.</summary>
        public string Type { get; set; }

        public string Name { get; set; }

        /// <summary>EasyPay, meter, notice or DSTV customer number.</summary>
        public string Number { get; set; }
    }

    public class ShoppingList
    {
        public string ListId { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public bool Default { get; set; }

        public DateTime Modified { get; set; }

        public int ModifiedDaysAgo { set => Modified = DateTime.Today.AddDays(-value); }

        public string PromotionalText { get; set; }

        public List<ListItem> Items { get; set; } = new List<ListItem>();
    }

    public class ListItem
    {
        public string Code { get; set; }

        public int Qty { get; set; }
    }

    public class ClubCard
    {
        public string Number { get; set; }

        public string HolderIdNumber { get; set; }

        /// <summary>yyyy-MM-dd</summary>
        public string HolderDateOfBirth { get; set; }

        /// <summary>Customer id of the online user the card is linked to, if any.</summary>
        public string LinkedCustomerId { get; set; }

        /// <summary>Cashback channels the holder chose when the card was issued in store.</summary>
        public bool CashbackEmailConsent { get; set; }

        public bool CashbackSmsConsent { get; set; }

        public List<int> Segments { get; set; } = new List<int>();

        public int PointsBalance { get; set; }

        public int PointsToQualify { get; set; }

        public string TotalSpent { get; set; } = "0.00";

        public List<NameValue> Buckets { get; set; } = new List<NameValue>();

        public List<PartnerPoint> PartnerPoints { get; set; } = new List<PartnerPoint>();

        public List<PointsTransaction> Transactions { get; set; } = new List<PointsTransaction>();

        public decimal CashbackBalance { get; set; }

        public List<CashbackIssue> CashbackIssues { get; set; } = new List<CashbackIssue>();

        /// <summary>App-only deals offered to the card.</summary>
        public List<string> Deals { get; set; } = new List<string>();

        /// <summary>App-only deals loaded to the card.</summary>
        public List<string> LoadedDeals { get; set; } = new List<string>();
    }

    public class NameValue
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    public class PartnerPoint
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public string LogoUrl { get; set; }

        public string Link { get; set; }
    }

    public class PointsTransaction
    {
        public DateTime Date { get; set; }

        public int DaysAgo { set => Date = DateTime.Today.AddDays(-value); }

        public string Location { get; set; }

        public string Earned { get; set; }

        public string Spent { get; set; }
    }

    public class CashbackIssue
    {
        public string AmountIssued { get; set; }

        public string AvailableAmount { get; set; }

        public DateTime IssueDate { get; set; }

        public DateTime ExpiryDate { get; set; }

        public int IssuedDaysAgo { set => IssueDate = DateTime.Today.AddDays(-value); }

        public int ExpiresInDays { set => ExpiryDate = DateTime.Today.AddDays(value); }
    }
}
