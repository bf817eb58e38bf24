/*
 * Response with a code and per-item results under listAndStatus. The list is an
 * ObservableCollection for binding, but its items raise no change events.
 */
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace Renroren.Models.ShoppingLists
{
	public class AddToCartResponse
	{
		[JsonProperty("code")]
		public string Code{ get; set; }

		[JsonProperty("listAndStatus")]
		public ObservableCollection<AddToCartItem> AddToCartList{ get; set; }
	}

	public class AddToCartItem
	{
		[JsonProperty("addedProductCode")]
		public bool AddedProductCode{ get; set; }

		[JsonProperty("quantityAdded")]
		public string QuantityAdded{ get; set; }

		[JsonProperty("successStatusCode")]
		public string SuccessStatusCode{ get; set; }
	}
}
