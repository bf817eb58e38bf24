/*
 * JSON body for adding to a cart: user email, wish list id and a product list, all sent as
 * strings.
 */
using Newtonsoft.Json;


namespace Renroren.Models.ShoppingLists
{
	public class AddToCartRequest
	{
		
		[JsonProperty("userEmail")]
		public string user { get; set; }

		[JsonProperty("wishlistid")]
		public string wishListId { get; set; }

		[JsonProperty("productList")]
		public string productList { get; set; }
	}
}
