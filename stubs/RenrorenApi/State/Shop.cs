// Stand-in for the retailer's REST API: products, app-only deals, shop categories, banners, charities and lookups.
using System;
using System.Collections.Generic;

namespace RenrorenApi.State
{
    /// <summary>
    /// Plain settable records for products, deals, shop categories, banners, charities, donations,
    /// titles and topics. The write-only StartDaysAgo and EndInDays setters set a date relative to
    /// today. Donation's DaysAgo counts from now instead, so it keeps the time of day.
    /// </summary>
    public class Product
    {
        public string Code { get; set; }

        public string Name { get; set; }

        public string Brand { get; set; }

        public string Description { get; set; }

        public string ImageUrl { get; set; }

        public decimal Price { get; set; }

        public bool InStock { get; set; }
    }

    public class Deal
    {
        public string PromotionId { get; set; }

        public string CorrelationId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string OfferText { get; set; }

        public string ConditionText { get; set; }

        public bool IsOrderThreshold { get; set; }

        public string ImageUrl { get; set; }

        public string StickerUrl { get; set; }

        public string Disclaimer { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public int StartDaysAgo { set => StartDate = DateTime.Today.AddDays(-value); }

        public int EndInDays { set => EndDate = DateTime.Today.AddDays(value); }

        public List<string> Products { get; set; } = new List<string>();
    }

    public class ShopCategory
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public string ImageUrl { get; set; }

        public string Link { get; set; }
    }

    public class Banner
    {
        public string Id { get; set; }

        public string ImageUrl { get; set; }

        public string Link { get; set; }
    }

    public class Charity
    {
        public string CharityId { get; set; }

        public string MemberAccount { get; set; }

        public string ReasonCode { get; set; }

        public string StoreId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string KeyFacts { get; set; }

        public string Image { get; set; }

        public string Logo { get; set; }
    }

    public class Donation
    {
        public string ClubCardNumber { get; set; }

        public string ReasonCode { get; set; }

        public decimal Amount { get; set; }

        public DateTime Date { get; set; } = DateTime.Now;

        public int DaysAgo { set => Date = DateTime.Now.AddDays(-value); }
    }

    public class Title
    {
        public string Code { get; set; }

        public string Name { get; set; }
    }

    public class Topic
    {
        public string Code { get; set; }

        public string Name { get; set; }

        public bool PharmacyRelated { get; set; }
    }
}
