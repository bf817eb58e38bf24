// Stand-in for the retailer's REST API: donating ClubCard cashback to charities. Donations reduce the card's cashback
// (also seen in users/current) and appear in the donation history. Status "SUCCESS", else "INSUFFICIENT_CASHBACK",
// "INVALID_AMOUNT" or "ERROR"; amounts as "R0.00", a history row's amount as "0.00" (the app writes the rand sign).
using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using RenrorenApi.State;

namespace RenrorenApi.Endpoints
{
    public static class CharityEndpoints
    {
        private const string Charities = "/rest/v2/renroren/users/current/charities";

        public static void Map(WebApplication app)
        {
            app.MapPost(Charities, (HttpContext c, ApiState s) => Auth.ForUser(c, s, List));
            app.MapPost(Charities + "/details", (HttpContext c, ApiState s) => Auth.ForUser(c, s, Details));
            app.MapPost(Charities + "/donations", (HttpContext c, ApiState s) => Auth.ForUser(c, s, Donate));
            app.MapPost(Charities + "/donations/history", (HttpContext c, ApiState s) => Auth.ForUser(c, s, History));
        }

        private static object Item(Charity charity)
        {
            return new
            {
                charityID = charity.CharityId,
                charityMemberAccount = charity.MemberAccount,
                charityReasonCode = charity.ReasonCode,
                charityStoreID = charity.StoreId,
                charityName = charity.Name,
                charityDescription = charity.Description,
                charityKeyfacts = charity.KeyFacts,
                charityImage = charity.Image,
                charityLogo = charity.Logo
            };
        }

        private static decimal Donated(ApiState state, ClubCard card)
        {
            return card == null ? 0 : state.Donations.Where(d => d.ClubCardNumber == card.Number).Sum(d => d.Amount);
        }

        private static object List(ApiState state, User user, JObject body)
        {
            var card = state.FindCard(user.ClubCardNumber);

            return new
            {
                status = "SUCCESS",
                donateCashbackHeaderTitle = state.Settings.DonateCashbackTitle,
                donateCashbackHeaderDescription = state.Settings.DonateCashbackDescription,
                donateCashbackImageUrl = state.Settings.DonateCashbackImageUrl,
                cashbackAvailableToDonate = Http.Rand(card?.CashbackBalance ?? 0),
                cashbackDonated = Http.Rand(Donated(state, card)),
                charityList = state.Charities.Select(Item)
            };
        }

        private static object Details(ApiState state, User user, JObject body)
        {
            var card = state.FindCard(user.ClubCardNumber);
            var charity = state.Charities.FirstOrDefault(c => c.CharityId == body.Str("charityAccountID"));
            if (charity == null)
            {
                return new { status = "ERROR" };
            }

            return new
            {
                status = "SUCCESS",
                charityList = new[] { Item(charity) },
                userTotalCashbackValue = Http.Rand(card?.CashbackBalance ?? 0),
                usertotalCashbackDonatedValue = Http.Rand(Donated(state, card))
            };
        }

        private static object Donate(ApiState state, User user, JObject body)
        {
            var card = state.FindCard(user.ClubCardNumber);
            var charity = state.Charities.FirstOrDefault(c => c.CharityId == body.Str("charityAccountNumber"));
            if (card == null || charity == null)
            {
                return new { status = "ERROR" };
            }

            if (!Http.TryParseAmount(body.Str("amount"), out var amount) || amount <= 0)
            {
                return new { status = "INVALID_AMOUNT" };
            }

            amount = Math.Round(amount, 2);
            if (amount > card.CashbackBalance)
            {
                return new { status = "INSUFFICIENT_CASHBACK", userTotalCashbackValue = Http.Rand(card.CashbackBalance) };
            }

            card.CashbackBalance -= amount;
            state.Donations.Add(new Donation { ClubCardNumber = card.Number, ReasonCode = charity.ReasonCode, Amount = amount });

            return new
            {
                status = "SUCCESS",
                userTotalCashbackValue = Http.Rand(card.CashbackBalance),
                usertotalCashbackDonatedValue = Http.Rand(Donated(state, card))
            };
        }

        private static object History(ApiState state, User user, JObject body)
        {
            var card = state.FindCard(user.ClubCardNumber);
            var donations = card == null
                ? new Donation[0]
                : state.Donations.Where(d => d.ClubCardNumber == card.Number).OrderByDescending(d => d.Date).ToArray();

            string NameOf(string reasonCode) => state.Charities.FirstOrDefault(c => c.ReasonCode == reasonCode)?.Name ?? reasonCode;

            return new
            {
                status = "SUCCESS",
                charityDetailsMaps = new[] { new { key = "all", value = "All charities" } }
                    .Concat(donations.Select(d => d.ReasonCode).Distinct().Select(code => new { key = code, value = NameOf(code) })),
                charityHistoryList = donations.Select(d => new
                {
                    charityName = NameOf(d.ReasonCode),
                    amount = Http.Money(d.Amount),
                    date = Http.Date(d.Date),
                    reasonCode = d.ReasonCode
                })
            };
        }
    }
}
