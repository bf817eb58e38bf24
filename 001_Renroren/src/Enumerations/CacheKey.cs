namespace Renroren.Enumerations
{
    /// <summary>
    /// Keys under which the managers keep their responses in the local cache.
    /// </summary>
    public enum CacheKey
    {
        /// <summary>
        /// Values follow declaration order, so inserting a member renumbers every member after it.
        /// </summary>
        CustomerDetails,
        PatientDetails,
        ScriptHistory,
        StoreDetail,
        Titles,
        ContactUsTopics,
        ClubCardBanner,
        ShoppingBanner,
        ShoppingCategory,
        UserShoppingList,
        ProductsList,
        AppOnlyDeals,
        AppOnlyPromotionDetails,
        NotificationHistory,
        CharityList,
        DonationHistoryDetails,
        FetchBillPayServices,
        FetchBillPaymentHistory
    }
}
