/*
 * Bindable models for one shopping list's products, plus two plain navigation parameter classes.
 * ShoppingListDetailResponse and ProductListItem derive from MvxNotifyPropertyChanged. Only the
 * properties routed through SetProperty notify views: ProductsList, Price and AddedToCart. The
 * other members are auto-properties, so changes to them after binding reach no view.
 */
using MvvmCross.ViewModels;
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace Renroren.Models.ShoppingLists
{
	public class ShoppingListDetailResponse :MvxNotifyPropertyChanged
	{
		
		[JsonProperty("code")]
		public string Code{ get; set; }

		/// <summary>
		/// SetProperty fires only when a different collection is assigned. Adding or removing items
		/// is reported by the ObservableCollection itself.
		/// </summary>
		private ObservableCollection<ProductListItem> _productsList;
		[JsonProperty("productList")]
		public ObservableCollection<ProductListItem> ProductsList
		{
			get
			{
				return _productsList;
			}
			set
			{
				SetProperty(ref _productsList, value);
			}
		}


	}



	public class ProductListItem:MvxNotifyPropertyChanged
	{
		private bool _addedToCart;
		/// <summary>
		/// Price is a decimal with no JsonProperty and is separate from the string ProductPrice
		/// mapped from productPrice. Nothing here converts one to the other.
		/// </summary>
		private decimal _price;
		public decimal Price
		{
			get
			{
				return _price;
			}
			set
			{
				SetProperty(ref _price, value);
			}
		}


		/// <summary>
		/// Mapped from addedtoCart, with a lower-case t. Because the setter uses SetProperty, a
		/// toggle updates bound views.
		/// </summary>
		[JsonProperty("addedtoCart")]
		public bool AddedToCart
		{
			get
			{
				return _addedToCart;
			}
			set
			{
				SetProperty(ref _addedToCart, value);
			}
		}

		[JsonProperty("productBrand")]
		public string ProductBrand { get; set; }

		[JsonProperty("productCode")]
		public string ProductCode { get; set; }

		[JsonProperty("productDesc")]
		public string ProductDesc { get; set; }

		[JsonProperty("productImageURL")]
		public string ProductImageUrl{ get; set; }

		[JsonProperty("productName")]
		public string ProductName { get; set; }

		[JsonProperty("productPrice")]
		public string ProductPrice { get; set; }

		[JsonProperty("sponsoredIndicator")]
		public string ProductSponsoredIndicator { get; set; }

		[JsonProperty("qty")]
		public string Quantity { get; set; }


		public string ProductImageBarcode
		{
			get; set;
		}
		public bool IsImageDownloaded
		{
			get; set;
		}
	}

	/// <summary>
	/// A plain class with no JSON names and no change notification. Its ProductsList is a single
	/// string, not the collection used above.
	/// </summary>
	public class ShoppingListNavigationViewModel
	{
		public string ProductsList
		{
			get;set;
		}
		public string  WishName{ get; set; }

		public string ModifiedDate { get; set; }

		public string ListId { get; set; }

		public string SharingUrl { get; set; }

		public bool ShowPromotionalListIcon
		{
			get; set;
		}

		public string ListPromotionalText
		{
			get; set;
		}
	}

	/// <summary>
	/// Carries a terms-accepted flag and an image file path as plain settable values, with no
	/// checks.
	/// </summary>
	public class SubmitScriptNavigationModel
	{
		public bool AcceptedTermsFlag
		{
			get; set;
		}
		public string ImageFileLocation
		{
			get; set;
		}
	}

}
