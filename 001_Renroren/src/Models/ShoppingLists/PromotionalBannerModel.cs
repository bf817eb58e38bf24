/*
 * JSON shapes for fetching a promotional banner by id and reading back its id, image URL and link.
 */
using Newtonsoft.Json;

namespace Renroren.Models.ShoppingLists
{
	#region Promo
	public class PromotionalBannerRequest
	{
		[JsonProperty("id")]
		public string BannerId { get; set; }
	}
	public class PromotionalBannerResponse
	{
		

		[JsonProperty("id")]
		public string BannerId { get; set; }

		[JsonProperty("imageUrl")]
		public string BannerImageUrl { get; set; }

		[JsonProperty("link")]
		public string BannerWebViewLink { get; set; }

		/// <summary>
		/// This and the barcode string below have no JsonProperty name and are not mapped to any
		/// key shown.
		/// </summary>
		public bool IsPromotionalBannerImageDownloaded
		{
			get; set;
		}

		public string PromotionalBannerImageBarcode
		{
			get; set;
		}
	}
	#endregion
}
