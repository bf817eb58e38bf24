/*
 * Response with a code and a bindable list of categories. Each category maps an id, image URL,
 * link and title from JSON.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace Renroren.Models.ShoppingLists
{
	public class ShoppingCategoryResponse
	{
		[JsonProperty("code")]
		public string Code{ get; set; }

		[JsonProperty("categoryDetailsList")]
		public ObservableCollection<CategoryDetailsListItem> CategoryDetailsList{ get; set; }
	}

	public class CategoryDetailsListItem
	{
		[JsonProperty("id")]
		public string CategoryId{ get; set; }

		[JsonProperty("imageUrl")]
		public string CategoryImageUrl{ get; set; }

		[JsonProperty("link")]
		public string CategoryWebViewLink{ get; set; }

		[JsonProperty("title")]
		public string CategoryName{ get; set; }

		/// <summary>
		/// Neither this nor IsCategoryImageDownloaded carries a JsonProperty name. Unless the
		/// payload has matching keys, they keep null and false.
		/// </summary>
		public string CategoryLogoImageBarcode
		{
			get; set;
		}

		public bool IsCategoryImageDownloaded
		{
			get; set;
		}
	}
}
