// Stand-in for the retailer's REST API: registration (users), the signed-in customer (users/current) and its profile update.
// Result codes as the app reads them: "0" success; "400" email already registered (register) or invalid fields (update, the
// message names them: invalidEmail, cellNumber, postalCode, Password mismatch); "1" ClubCard not found; "3" ClubCard or ID
// number already registered; "42" ClubCard holder details do not match; "54" communication consent needed to link the
// ClubCard (none given and none on file with the card); "999" incomplete registration details.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using RenrorenApi.State;

namespace RenrorenApi.Endpoints
{
    public static class CustomerEndpoints
    {
        private const string Rest = "/rest/v2/renroren/";

        private static readonly Regex EmailFormat = new Regex(@"^.+@.+\..+$");

        private static readonly ConcurrentDictionary<string, string> Barcodes = new ConcurrentDictionary<string, string>();

        private static readonly Dictionary<int, string> SegmentNames = new Dictionary<int, string>
        {
            { 100007, "Seniors Club" },
            { 100011, "Gold ClubCard" },
            { 100013, "Staff ClubCard" },
            { 100020, "Baby Club" },
            { 100042, "Body Shop" }
        };

        public static void Map(WebApplication app)
        {
            app.MapPost(Rest + "users", (HttpContext c, ApiState s) => Auth.Handle(c, s, false, Register));
            app.MapGet(Rest + "users/current", (HttpContext c, ApiState s) => Auth.Handle(c, s, true, Current));
            app.MapPost(Rest + "users/current", (HttpContext c, ApiState s) => Auth.Handle(c, s, true, Update));
        }

        private static object Result(string code, string title, string message)
        {
            return new { code, errorTitle = title, message };
        }

        private static IResult Refuse(string code, string title, string message)
        {
            return Http.Json(new { result = Result(code, title, message) });
        }

        /// <summary>
        /// A date the app sent (ISO date-time or yyyy-MM-dd) as yyyy-MM-dd.
        /// </summary>
        private static string DateOnly(string text)
        {
            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? Http.Date(date) : null;
        }

        private static IResult Register(ApiState state, Caller caller, JObject body)
        {
            var email = body.Str("emailAddress")?.Trim();
            var password = body.Str("password") ?? string.Empty;
            var confirm = body.Str("confirmPassword");
            if (string.IsNullOrWhiteSpace(body.Str("firstName")) || string.IsNullOrWhiteSpace(body.Str("lastName"))
                || email == null || !EmailFormat.IsMatch(email) || password.Length < 6 || (confirm != null && confirm != password))
            {
                return Refuse("999", "Registration failed", "Please check your details and try again.");
            }

            if (state.FindUserByEmail(email) != null)
            {
                return Refuse("400", "Account exists", "An account with this email address already exists. Please sign in.");
            }

            var idNumber = string.IsNullOrWhiteSpace(body.Str("idNumber")) ? null : Http.Digits(body.Str("idNumber"));
            var dateOfBirth = DateOnly(body.Str("dateOfBirth")) ?? DateOnly(body.Str("dateOfBirthString"));
            var emailConsent = body.Bool("accEmailConsentInfo");
            var smsConsent = body.Bool("accSMSConsentInfo");

            if (idNumber != null && state.Users.Any(u => u.IdNumber == idNumber))
            {
                return Refuse("3", "Already registered", "An online account already exists for this ID number. Please sign in or reset your password.");
            }

            ClubCard card = null;
            var memberId = Http.Digits(body.Str("memberID"));
            if (memberId.Length > 0)
            {
                card = state.FindCard(memberId);
                if (card == null)
                {
                    return Refuse("1", "ClubCard not found", "We could not find a ClubCard with this number.");
                }

                if (card.LinkedCustomerId != null)
                {
                    return Refuse("3", "ClubCard already registered", "This ClubCard is already linked to an online account.");
                }

                var idMismatch = idNumber != null && card.HolderIdNumber != null && card.HolderIdNumber != idNumber;
                var birthMismatch = idNumber == null && dateOfBirth != null && card.HolderDateOfBirth != null && card.HolderDateOfBirth != dateOfBirth;
                if (idMismatch || birthMismatch)
                {
                    return Refuse("42", "Details do not match", "Your details do not match those of the ClubCard holder.");
                }

                emailConsent |= card.CashbackEmailConsent;
                smsConsent |= card.CashbackSmsConsent;
                if (!emailConsent && !smsConsent)
                {
                    return Refuse("54", "Communication preferences", "Please tell us how we may send you your ClubCard cashback.");
                }
            }
            else if (body.Bool("joinClubCard"))
            {
                card = new ClubCard
                {
                    Number = NewCardNumber(state),
                    HolderIdNumber = idNumber,
                    HolderDateOfBirth = dateOfBirth,
                    PointsToQualify = 2000
                };
                state.ClubCards.Add(card);
            }

            var user = new User
            {
                CustomerId = "C" + state.NextInt().ToString("D6"),
                Email = email,
                Password = password,
                FirstName = body.Str("firstName").Trim(),
                LastName = body.Str("lastName").Trim(),
                Gender = body.Str("gender") ?? "0",
                SaResident = body.Bool("SAResident"),
                IdNumber = idNumber,
                DateOfBirth = dateOfBirth,
                CellNumber = Http.Digits(body.Str("cellNumber")),
                Address = new Address
                {
                    Line1 = body.Str("addressLine1"),
                    Suburb = body.Str("suburb"),
                    PostalCode = body.Str("postalCode"),
                    Country = body.Bool("SAResident") ? "ZA" : null
                },
                AccountEmailConsent = emailConsent,
                AccountSmsConsent = smsConsent,
                MarketingEmailConsent = body.Bool("marketingEmailConsentInfo"),
                MarketingSmsConsent = body.Bool("marketingSMSConsentInfo"),
                ClubCardNumber = card?.Number,
                AppVersion = body.Str("appVersion"),
                DeviceToken = body.Str("deviceToken")
            };
            state.Users.Add(user);

            if (card != null)
            {
                card.LinkedCustomerId = user.CustomerId;
            }

            var (access, refresh) = Auth.Issue(state, caller.Token.ClientId, user.CustomerId);

            return Http.Json(Payload(state, user, Result("0", null, "Registration successful"), access, refresh));
        }

        private static string NewCardNumber(ApiState state)
        {
            string number;
            do
            {
                number = "02" + (10000000000L + state.NextInt()).ToString(CultureInfo.InvariantCulture);
            }
            while (state.FindCard(number) != null);

            return number;
        }

        private static IResult Current(ApiState state, Caller caller, JObject body)
        {
            return Http.Json(Payload(state, caller.User, Result("0", null, null)));
        }

        private static IResult Update(ApiState state, Caller caller, JObject body)
        {
            var user = caller.User;
            var invalid = new List<string>();

            var email = body.Str("emailAddress")?.Trim() ?? user.Email;
            var emailChanged = !string.Equals(email, user.Email, StringComparison.OrdinalIgnoreCase);
            var other = state.FindUserByEmail(email);
            if (!EmailFormat.IsMatch(email) || email.Length > 128 || (other != null && other != user))
            {
                invalid.Add("invalidEmail");
            }

            var cell = body.Str("cellNumber") == null ? user.CellNumber : Http.Digits(body.Str("cellNumber"));
            if (cell.Length != 10)
            {
                invalid.Add("cellNumber");
            }

            var country = body.Str("country") ?? user.Address.Country;
            var postalCode = body.Str("postalCode") ?? user.Address.PostalCode;
            if (country == "ZA" && !string.IsNullOrEmpty(postalCode) && !Regex.IsMatch(postalCode, @"^\d{4}$"))
            {
                invalid.Add("postalCode");
            }

            if (emailChanged && body.Str("password") != user.Password)
            {
                invalid.Add("Password mismatch");
            }

            if (invalid.Count > 0)
            {
                return Refuse("400", "Invalid details", "Please correct: " + string.Join(", ", invalid));
            }

            user.FirstName = body.Str("firstName") ?? user.FirstName;
            user.LastName = body.Str("lastName") ?? user.LastName;
            user.Gender = body.Str("gender") ?? user.Gender;
            if (body["SAResident"] != null)
            {
                user.SaResident = body.Bool("SAResident");
            }

            user.IdNumber = user.SaResident ? Http.Digits(body.Str("idNumber") ?? user.IdNumber) : null;
            user.DateOfBirth = DateOnly(body.Str("dateOfBirth")) ?? user.DateOfBirth;
            user.CellNumber = cell;
            user.Address = new Address
            {
                Line1 = body.Str("addressLine1") ?? user.Address.Line1,
                Line2 = body.Str("addressLine2") ?? user.Address.Line2,
                Suburb = body.Str("suburb") ?? user.Address.Suburb,
                Town = user.Address.Town,
                PostalCode = postalCode,
                Country = country
            };
            SetIfPresent(body, "accEmailConsentInfo", v => user.AccountEmailConsent = v);
            SetIfPresent(body, "accSMSConsentInfo", v => user.AccountSmsConsent = v);
            SetIfPresent(body, "marketingEmailConsentInfo", v => user.MarketingEmailConsent = v);
            SetIfPresent(body, "marketingSMSConsentInfo", v => user.MarketingSmsConsent = v);

            Token access = null;
            Token refresh = null;
            if (emailChanged)
            {
                ChangeEmail(state, user, email);
                (access, refresh) = Auth.Issue(state, caller.Token.ClientId, user.CustomerId);
            }

            return Http.Json(Payload(state, user, Result("0", null, "Your details have been updated."), access, refresh));
        }

        private static void SetIfPresent(JObject body, string name, Action<bool> set)
        {
            if (body[name] != null && body[name].Type != JTokenType.Null)
            {
                set(body.Bool(name));
            }
        }

        private static void ChangeEmail(ApiState state, User user, string email)
        {
            var old = user.Email;
            user.Email = email;

            state.Patients.Where(p => p.UserEmail == old).ToList().ForEach(p => p.UserEmail = email);
            state.Payments.Where(p => p.UserEmail == old).ToList().ForEach(p => p.UserEmail = email);
            state.ScriptRequests.Where(r => r.UserEmail == old).ToList().ForEach(r => r.UserEmail = email);
        }

        /// <summary>
        /// The customer as users/current returns it (with new tokens after registration or an email change).
        /// </summary>
        public static object Payload(ApiState state, User user, object result, Token access = null, Token refresh = null)
        {
            var card = state.FindCard(user.ClubCardNumber);

            return new
            {
                SAResident = user.SaResident,
                addressDetails = new
                {
                    addressLine1 = user.Address?.Line1,
                    addressLine2 = user.Address?.Line2,
                    country = user.Address?.Country == null ? null : new { isocode = user.Address.Country },
                    postalCode = user.Address?.PostalCode,
                    suburb = user.Address?.Suburb,
                    town = user.Address?.Town
                },
                contactDetails = string.IsNullOrEmpty(user.CellNumber)
                    ? new object[0]
                    : new object[] { new { number = user.CellNumber, typeID = "2" } },
                barCodeClubCardImage = card == null ? null : Barcodes.GetOrAdd(card.Number, Barcode.Base64Png),
                customerID = user.CustomerId,
                dateOfBirth = user.DateOfBirth,
                emailAddress = user.Email,
                firstName = user.FirstName,
                gender = user.Gender,
                idNumber = user.IdNumber,
                lastName = user.LastName,
                loyaltyDetails = Loyalty(user, card),
                oauthToken = access?.Value,
                oauthTokenExpiredDate = access == null ? null : access.ExpiresAt.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture),
                preferredName = user.FirstName,
                refreshOAuthToken = refresh?.Value,
                result,
                segmentDetails = card == null
                    ? new object[0]
                    : card.Segments.Select(id => (object)new
                    {
                        endDate = Http.DateTimeText(DateTime.Today.AddYears(1)),
                        segmentDescription = SegmentNames.TryGetValue(id, out var name) ? name : "Segment " + id,
                        segmentID = id,
                        segmentStatus = 1,
                        segmentType = "Loyalty",
                        startDate = Http.DateTimeText(DateTime.Today.AddYears(-1))
                    }).ToArray()
            };
        }

        private static object Loyalty(User user, ClubCard card)
        {
            var quarterStart = new DateTime(DateTime.Today.Year, ((DateTime.Today.Month - 1) / 3 * 3) + 1, 1);
            var quarterEnd = quarterStart.AddMonths(3).AddDays(-1);

            return new
            {
                accEmailConsentInfo = user.AccountEmailConsent,
                accSMSConsentInfo = user.AccountSmsConsent,
                clubCardNumber = card?.Number,
                marketingEmailConsentInfo = user.MarketingEmailConsent,
                marketingSmsConsentInfo = user.MarketingSmsConsent,
                cbrStatement = card == null ? null : new
                {
                    africaCBRAccount = new
                    {
                        accountID = "CBR" + card.Number,
                        cbrBalance = Http.Money(card.CashbackBalance),
                        cbrTransactionList = card.CashbackIssues.Select(i => new
                        {
                            amountIssued = i.AmountIssued,
                            availableAmount = i.AvailableAmount,
                            expiryDate = Http.DateTimeText(i.ExpiryDate),
                            issueDate = Http.DateTimeText(i.IssueDate)
                        })
                    }
                },
                pointsStatement = card == null ? null : new
                {
                    africaAccount = new
                    {
                        accountID = "PS" + card.Number,
                        pointsBalance = card.PointsBalance.ToString(CultureInfo.InvariantCulture),
                        pointsToQualify = card.PointsToQualify.ToString(CultureInfo.InvariantCulture),
                        psTransactions = new
                        {
                            balance = card.PointsBalance.ToString(CultureInfo.InvariantCulture),
                            psTransactionList = card.Transactions.OrderByDescending(t => t.Date).Select(t => new
                            {
                                date = Http.DateTimeText(t.Date),
                                earned = t.Earned,
                                location = t.Location,
                                spent = t.Spent
                            })
                        },
                        ps_PartnerPoints = new
                        {
                            balance = card.PartnerPoints.Sum(p => int.TryParse(p.Value, out var v) ? v : 0).ToString(CultureInfo.InvariantCulture),
                            psPointList = card.PartnerPoints.Select(p => new { name = p.Name, value = p.Value, logoUrl = p.LogoUrl, link = p.Link })
                        },
                        ps_PointsBuckets = new
                        {
                            balance = card.PointsBalance.ToString(CultureInfo.InvariantCulture),
                            psPointList = card.Buckets.Select(b => new { name = b.Name, value = b.Value })
                        },
                        totalSpent = card.TotalSpent
                    },
                    endDate = Http.DateTimeText(quarterEnd),
                    startDate = Http.DateTimeText(quarterStart)
                }
            };
        }
    }
}
