// Stand-in for the retailer's REST API: shop-online categories and banners, the user's shopping lists and online basket,
// and app-only ClubCard deals (terms, the card's deals, loading a deal to the card, a deal's products).
// Codes as the app reads them: lists and categories "Success"; deals "SUCCESS"/"ERROR" with
// "NO PROMOTION FOUND FOR THE USER"; deal details "Success"; basket lines "SUCCESS"/"ERROR".
// The deals' end and next start dates come as Java's Date.toString ("Tue Dec 31 00:00:00 SAST 2030"): the app takes
// the month, day and year from its space-separated parts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using RenrorenApi.State;

namespace RenrorenApi.Endpoints
{
    public static class ShopEndpoints
    {
        private const string Rest = "/rest/v2/renroren/";

        private const string Current = Rest + "users/current/";

        public static void Map(WebApplication app)
        {
            app.MapGet(Rest + "shopcategories", (HttpContext c, ApiState s) => Auth.ForUser(c, s, Categories));
            app.MapGet(Rest + "banners/{id}", (HttpContext c, ApiState s, string id) => Auth.Handle(c, s, true, (state, caller, body) => Banner(state, id)));
            app.MapPost(Current + "shoppinglists", (HttpContext c, ApiState s) => Auth.ForUser(c, s, ShoppingLists));
            app.MapPost(Current + "shoppinglists/products", (HttpContext c, ApiState s) => Auth.ForUser(c, s, ShoppingListProducts));
            app.MapPost(Current + "carts/current/entries", (HttpContext c, ApiState s) => Auth.ForUser(c, s, AddToCart));
            app.MapPost(Current + "appdeals/terms", (HttpContext c, ApiState s) => Auth.ForUser(c, s, Terms));
            app.MapPost(Current + "appdeals", (HttpContext c, ApiState s) => Auth.ForUser(c, s, Deals));
            app.MapPost(Current + "appdeals/load", (HttpContext c, ApiState s) => Auth.ForUser(c, s, LoadDeal));
            app.MapPost(Current + "appdeals/details", (HttpContext c, ApiState s) => Auth.ForUser(c, s, DealDetails));
        }

        private static object Categories(ApiState state, User user, JObject body)
        {
            return new
            {
                code = "Success",
                categoryDetailsList = state.ShopCategories.Select(c => new { id = c.Id, imageUrl = c.ImageUrl, link = c.Link, title = c.Title })
            };
        }

        private static IResult Banner(ApiState state, string id)
        {
            var banner = state.Banners.FirstOrDefault(b => b.Id == id);
            return banner == null
                ? Http.Errors(StatusCodes.Status404NotFound, "UnknownIdentifierError", $"Banner '{id}' not found")
                : Http.Json(new { id = banner.Id, imageUrl = banner.ImageUrl, link = banner.Link });
        }

        // ---- shopping lists and basket ----

        private static object ShoppingLists(ApiState state, User user, JObject body)
        {
            return new
            {
                code = "Success",
                wishList = user.ShoppingLists.Select(l => new
                {
                    defaultwishlist = l.Default,
                    modifiedDate = l.Modified.ToString("d MMM yyyy", CultureInfo.InvariantCulture),
                    productQuanity = l.Items.Sum(i => i.Qty).ToString(CultureInfo.InvariantCulture),
                    listShareURL = "https://retailer.example/shoppinglist/share/" + l.ListId,
                    listName = l.Name,
                    listId = l.ListId,
                    listType = l.Type,
                    listPromotionalText = l.PromotionalText,
                    showListPromotionalIcon = !string.IsNullOrEmpty(l.PromotionalText)
                })
            };
        }

        private static object ShoppingListProducts(ApiState state, User user, JObject body)
        {
            var list = user.ShoppingLists.FirstOrDefault(l => l.ListId == body.Str("wishlistid"));
            if (list == null)
            {
                return new { code = "Failure" };
            }

            return new
            {
                code = "Success",
                productList = list.Items
                    .Select(i => (Item: i, Product: state.Products.FirstOrDefault(p => p.Code == i.Code)))
                    .Where(x => x.Product != null)
                    .Select(x => new
                    {
                        addedtoCart = user.Cart.Any(c => c.Code == x.Product.Code),
                        productBrand = x.Product.Brand,
                        productCode = x.Product.Code,
                        productDesc = x.Product.Description,
                        productImageURL = x.Product.ImageUrl,
                        productName = x.Product.Name,
                        productPrice = Http.Money(x.Product.Price),
                        sponsoredIndicator = "N",
                        qty = x.Item.Qty.ToString(CultureInfo.InvariantCulture)
                    })
            };
        }

        /// <summary>
        /// productList is "code^code^...": each product in stock is added to the user's basket.
        /// </summary>
        private static object AddToCart(ApiState state, User user, JObject body)
        {
            var codes = (body.Str("productList") ?? string.Empty).Split('^', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            var lines = new List<object>();

            foreach (var code in codes)
            {
                var product = state.Products.FirstOrDefault(p => p.Code == code);
                if (product == null || !product.InStock)
                {
                    lines.Add(new { addedProductCode = false, quantityAdded = "0", successStatusCode = "ERROR" });
                    continue;
                }

                var entry = user.Cart.FirstOrDefault(c => c.Code == code);
                if (entry == null)
                {
                    user.Cart.Add(new ListItem { Code = code, Qty = 1 });
                }
                else
                {
                    entry.Qty++;
                }

                lines.Add(new { addedProductCode = true, quantityAdded = "1", successStatusCode = "SUCCESS" });
            }

            return new { code = lines.Count == 0 ? "Failure" : "Success", listAndStatus = lines };
        }

        // ---- app-only deals ----

        private static object Terms(ApiState state, User user, JObject body)
        {
            if (state.FindCard(user.ClubCardNumber) == null)
            {
                return new { Statuscode = "ERROR", tAndC = false };
            }

            // getSave true reads the consent; false records that the user accepted the terms.
            if (!body.Bool("getSave"))
            {
                user.DealsTermsAccepted = true;
            }

            return new
            {
                tAndC = user.DealsTermsAccepted,
                tAndCText = state.Settings.DealsTermsText,
                imageDeals4U = state.Settings.DealsImageUrl,
                delas4UText = state.Settings.DealsBannerText,
                Statuscode = "SUCCESS"
            };
        }

        private static object DealsAnswer(ApiState state, ClubCard card, string registered = null)
        {
            var deals = card.Deals
                .Select(id => state.Deals.FirstOrDefault(d => d.PromotionId == id))
                .Where(d => d != null && d.EndDate >= DateTime.Today)
                .ToList();

            var settings = state.Settings;
            var remaining = Math.Max(0, settings.MaxDealsLoaded - card.LoadedDeals.Count);

            if (deals.Count == 0)
            {
                return new { code = "SUCCESS", message = "NO PROMOTION FOUND FOR THE USER", promotionsToBeRegistered = 0, promotionsToBeShown = 0, isPromoRegistered = registered };
            }

            return new
            {
                code = "SUCCESS",
                promoEndDate = JavaDate(settings.DealsEndDate),
                nextPromotionStartDate = JavaDate(settings.DealsNextStartDate),
                promotionsToBeRegistered = remaining,
                promotionsToBeShown = deals.Count,
                promotionsList = deals.Select(d => new
                {
                    endDate = Http.DateTimeText(d.EndDate),
                    isOrderThreshold = d.IsOrderThreshold,
                    isRegistered = card.LoadedDeals.Contains(d.PromotionId),
                    orderActValue = d.OfferText,
                    orderCondValue = d.ConditionText,
                    productImageURL = d.ImageUrl,
                    promotionCorrelationID = d.CorrelationId,
                    promotionDesc = d.Description,
                    promotionID = d.PromotionId,
                    promotionName = d.Name,
                    startDate = Http.DateTimeText(d.StartDate),
                    stickerURL = d.StickerUrl
                }),
                message = registered == null ? null : registered == "SUCCESS" ? "The deal has been loaded to your ClubCard." : "The deal could not be loaded to your ClubCard.",
                appImageUrl = settings.DealsImageUrl,
                displayText = $"You can load {remaining} more deal{(remaining == 1 ? string.Empty : "s")} to your ClubCard.",
                isPromoRegistered = registered
            };
        }

        private static string JavaDate(string date)
        {
            // Writes the date in the layout of Java's Date.toString, but the time is always
            // midnight and the zone always SAST, whereas Java writes the JVM's default zone. Text
            // that is not yyyy-MM-dd is passed through unchanged.
            return DateTime.TryParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day)
                ? day.ToString("ddd MMM dd HH:mm:ss 'SAST' yyyy", CultureInfo.InvariantCulture)
                : date;
        }

        private static object Deals(ApiState state, User user, JObject body)
        {
            var card = state.FindCard(user.ClubCardNumber);
            return card == null ? new { code = "ERROR", message = "No ClubCard on this account." } : DealsAnswer(state, card);
        }

        /// <summary>
        /// Loads a deal to the card: ERROR when it is not offered to the card, already loaded or the load limit is reached.
        /// </summary>
        private static object LoadDeal(ApiState state, User user, JObject body)
        {
            var card = state.FindCard(user.ClubCardNumber);
            if (card == null)
            {
                return new { code = "ERROR", message = "No ClubCard on this account." };
            }

            var id = body.Str("promo_code");
            var deal = state.Deals.FirstOrDefault(d => d.PromotionId == id && d.CorrelationId == (body.Str("promo_correlationID") ?? d.CorrelationId));
            var loadable = deal != null && card.Deals.Contains(id) && !card.LoadedDeals.Contains(id)
                && card.LoadedDeals.Count < state.Settings.MaxDealsLoaded && deal.EndDate >= DateTime.Today;

            if (loadable)
            {
                card.LoadedDeals.Add(id);
            }

            return DealsAnswer(state, card, loadable ? "SUCCESS" : "ERROR");
        }

        private static object DealDetails(ApiState state, User user, JObject body)
        {
            var deal = state.Deals.FirstOrDefault(d => d.PromotionId == body.Str("promotionId"));
            if (deal == null)
            {
                return new { statuscode = "Failure" };
            }

            return new
            {
                statuscode = "Success",
                code = deal.PromotionId,
                stickerMediaUrls = deal.StickerUrl,
                name = deal.Name,
                description = deal.Description,
                apponlymessage = deal.Disclaimer,
                endDate = deal.EndDate.ToString("d MMMM yyyy", CultureInfo.InvariantCulture),
                productList = deal.Products
                    .Select(code => state.Products.FirstOrDefault(p => p.Code == code))
                    .Where(p => p != null)
                    .Select(p => new
                    {
                        addedtoCart = user.Cart.Any(c => c.Code == p.Code),
                        brand = p.Brand,
                        code = p.Code,
                        description = p.Description,
                        imageUrl = p.ImageUrl,
                        name = p.Name,
                        pricevalue = Http.Rand(p.Price)
                    })
            };
        }
    }
}
