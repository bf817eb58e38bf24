namespace Renroren.Models
{
    /// <summary>
    /// Points earned with one ClubCard partner.
    /// </summary>
    public class PartnerPoints
    {
        public string Name { get; set; }

        public int Value { get; set; }

        public string PartnerWebPageUrl { get; set; }

        /// <summary>
        /// The logo is fetched from this URL, and the result is kept in PartnerLogoImageBarcode.
        /// </summary>
        public string PartnerLogoImageUrl { get; set; }

        /// <summary>
        /// The downloaded logo (JSON of its bytes), once the list has fetched it.
        /// </summary>
        public string PartnerLogoImageBarcode { get; set; }
    }
}
