/*
 * JSON shapes for shopping lists. The request has the same user, wish list id and product list
 * keys as AddToCartRequest, plus a list type. The response returns a code and a bindable
 * collection of list summaries: default flag, date, count, share URL, name, id, type and
 * promotional text and icon flag.
 */
using System.Collections.ObjectModel;
using MvvmCross.ViewModels;
using Newtonsoft.Json;

namespace Renroren.Models.ShoppingLists
{
	public class ShoppingListRequest
	{
		[JsonProperty("userEmail")]
		public string user { get; set; }

		[JsonProperty("wishlistid")]
		public string wishListId { get; set; }

		[JsonProperty("productList")]
		public string productList { get; set; }

		/// <summary>
		/// listType is sent under the key WType, whose casing differs from the other keys. Changing
		/// the string changes the key that is sent.
		/// </summary>
		[JsonProperty("WType")]
		public string listType { get; set; }
	}

	public class ShoppingListResponse
	{
		

		[JsonProperty("code")]
		public string Code{ get; set; }

		[JsonProperty("wishList")]
		public ObservableCollection<UserShoppingListItem> UserShoppingLists{ get; set; }


	}

	public class UserShoppingListItem
	{

		[JsonProperty("defaultwishlist")]
		public bool DefaultWishList
		{
			get; set;
		}

		[JsonProperty("modifiedDate")]
		public string ModifiedDate{ get; set; }


		/// <summary>
		/// The count arrives as a string under productQuanity. The property keeps that spelling,
		/// and renaming the key string would stop it binding.
		/// </summary>
		[JsonProperty("productQuanity")]
		public string ProductQuanity{ get; set; }

		[JsonProperty("listShareURL")]
		public string ShareUrl{ get; set; }


		[JsonProperty("listName")]
		public string ListName{ get; set; }

		[JsonProperty("listId")]
		public string ListId{ get; set; }

		[JsonProperty("listType")]
		public string ListType{ get; set; }

		[JsonProperty("listPromotionalText")]
		public string ListPromotionalText{ get; set; }

		[JsonProperty("showListPromotionalIcon")]
		public bool ShowListPromotionalIcon{ get; set; }




	}
}
