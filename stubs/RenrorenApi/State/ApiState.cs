// Stand-in for the retailer's REST API: the whole in-memory state, seeded from seed.json.
// Endpoints change it under the Sync lock. Tests read it through ApiHost.State(app) and may call the test hooks
// below (LatestOtp, CompletePayment, ValidatePatient, AddNotification) while holding no lock.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using RenrorenApi.Endpoints;

namespace RenrorenApi.State
{
    public class ApiSettings
    {
        public string LatestAppVersion { get; set; } = "1.0";

        public int AccessTokenSeconds { get; set; } = 3600;

        public int RefreshTokenDays { get; set; } = 30;

        public int OtpSeconds { get; set; } = 300;

        public int OtpMaxSends { get; set; } = 3;

        public int OtpMaxAttempts { get; set; } = 3;

        public string PushProjectUuid { get; set; }

        /// <summary>A payment waiting at PayU counts as paid when its confirmation is asked for.</summary>
        public bool PaymentsAutoApprove { get; set; } = true;

        public string PayuUrl { get; set; }

        public int MaxDealsLoaded { get; set; } = 3;

        public string DealsEndDate { get; set; }

        public string DealsNextStartDate { get; set; }

        public string DealsImageUrl { get; set; }

        public string DealsBannerText { get; set; }

        public string DealsTermsText { get; set; }

        public string DonateCashbackTitle { get; set; }

        public string DonateCashbackDescription { get; set; }

        public string DonateCashbackImageUrl { get; set; }
    }

    public class ApiState
    {
        [JsonIgnore]
        public object Sync { get; } = new object();

        public ApiSettings Settings { get; set; } = new ApiSettings();

        public List<Client> Clients { get; set; } = new List<Client>();

        public List<Token> Tokens { get; set; } = new List<Token>();

        public List<User> Users { get; set; } = new List<User>();

        public List<ClubCard> ClubCards { get; set; } = new List<ClubCard>();

        public List<Store> Stores { get; set; } = new List<Store>();

        /// <summary>Weekday ("Mon".."Sun") to "HH:mm-HH:mm" or "closed".</summary>
        public Dictionary<string, string> StoreHours { get; set; } = new Dictionary<string, string>();

        public Dictionary<string, string> ClinicHours { get; set; } = new Dictionary<string, string>();

        public List<SpecialDay> SpecialDays { get; set; } = new List<SpecialDay>();

        public List<BillService> BillServices { get; set; } = new List<BillService>();

        public List<EasyPayBiller> EasyPayBillers { get; set; } = new List<EasyPayBiller>();

        public List<DstvAccount> DstvAccounts { get; set; } = new List<DstvAccount>();

        public List<TrafficFine> TrafficFines { get; set; } = new List<TrafficFine>();

        public List<Meter> Meters { get; set; } = new List<Meter>();

        public List<Verification> Verifications { get; set; } = new List<Verification>();

        public List<Payment> Payments { get; set; } = new List<Payment>();

        public List<Charity> Charities { get; set; } = new List<Charity>();

        public List<Donation> Donations { get; set; } = new List<Donation>();

        public List<Product> Products { get; set; } = new List<Product>();

        public List<Deal> Deals { get; set; } = new List<Deal>();

        public List<ShopCategory> ShopCategories { get; set; } = new List<ShopCategory>();

        public List<Banner> Banners { get; set; } = new List<Banner>();

        public List<Title> Titles { get; set; } = new List<Title>();

        public List<Topic> Topics { get; set; } = new List<Topic>();

        public List<Patient> Patients { get; set; } = new List<Patient>();

        public List<Script> Scripts { get; set; } = new List<Script>();

        public List<ScriptRequest> ScriptRequests { get; set; } = new List<ScriptRequest>();

        public List<MedicalAidUpdate> MedicalAidUpdates { get; set; } = new List<MedicalAidUpdate>();

        public List<Otp> Otps { get; set; } = new List<Otp>();

        public List<OutboxMessage> Outbox { get; set; } = new List<OutboxMessage>();

        public List<PushSubscription> PushSubscriptions { get; set; } = new List<PushSubscription>();

        public List<Notification> Notifications { get; set; } = new List<Notification>();

        private int _sequence = 1000;

        /// <summary>
        /// Reads the seed: the copy of seed.json embedded in the assembly.
        /// </summary>
        public static ApiState Load()
        {
            string json;
            using (var stream = typeof(ApiState).Assembly.GetManifestResourceStream("seed.json"))
            using (var reader = new StreamReader(stream))
            {
                json = reader.ReadToEnd();
            }

            var state = new ApiState();
            JsonConvert.PopulateObject(json, state, new JsonSerializerSettings
            {
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                DateParseHandling = DateParseHandling.None
            });
            state.LinkSeed();

            return state;
        }

        private void LinkSeed()
        {
            foreach (var user in Users.Where(u => !string.IsNullOrEmpty(u.ClubCardNumber)))
            {
                var card = FindCard(user.ClubCardNumber);
                if (card != null)
                {
                    card.LinkedCustomerId = user.CustomerId;
                }
            }

            foreach (var payment in Payments)
            {
                payment.Guid = payment.Guid ?? NewGuid();
                payment.PayuReference = payment.PayuReference ?? NextNumber("PU");
                if (payment.Status == "Paid")
                {
                    payment.OrderCode = payment.OrderCode ?? NextNumber("RO");
                    payment.TransId = payment.TransId ?? NextNumber("TX");
                }
            }
        }

        // ---- lookups (call under Sync) ----

        public User FindUserByEmail(string email)
        {
            return string.IsNullOrWhiteSpace(email)
                ? null
                : Users.FirstOrDefault(u => string.Equals(u.Email, email.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        public User FindUserByCustomerId(string customerId)
        {
            return Users.FirstOrDefault(u => u.CustomerId == customerId);
        }

        /// <summary>
        /// Finds the online user for an email address, a ClubCard number or an SA ID number.
        /// </summary>
        public User FindUserByLogin(string login)
        {
            if (string.IsNullOrWhiteSpace(login))
            {
                return null;
            }

            var digits = new string(login.Where(c => !char.IsWhiteSpace(c)).ToArray());

            if (digits.All(char.IsDigit))
            {
                return Users.FirstOrDefault(u => u.ClubCardNumber == digits)
                    ?? Users.FirstOrDefault(u => u.IdNumber == digits);
            }

            return FindUserByEmail(login);
        }

        public ClubCard FindCard(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
            {
                return null;
            }

            var digits = Http.Digits(number);

            return ClubCards.FirstOrDefault(c => c.Number == digits);
        }

        public Store FindStore(string id)
        {
            return int.TryParse(id, out var number) ? Stores.FirstOrDefault(s => s.Id == number) : null;
        }

        public Patient FindPatient(string marconiId)
        {
            return string.IsNullOrEmpty(marconiId) ? null : Patients.FirstOrDefault(p => p.MarconiId == marconiId);
        }

        public Patient MainPatient(User user)
        {
            return Patients.FirstOrDefault(p => p.UserEmail == user.Email && !p.IsDependant);
        }

        public string NextNumber(string prefix)
        {
            return prefix + (++_sequence).ToString("D6");
        }

        public int NextInt()
        {
            return ++_sequence;
        }

        public static string NewGuid()
        {
            return Guid.NewGuid().ToString("N");
        }

        // ---- test hooks ----

        /// <summary>
        /// Test hook: the last OTP sent for what the user typed (email, ClubCard number or SA ID number), or null.
        /// </summary>
        public string LatestOtp(string input)
        {
            lock (Sync)
            {
                return Otps.LastOrDefault(o => string.Equals(o.Input?.Trim(), input?.Trim(), StringComparison.OrdinalIgnoreCase))?.Code;
            }
        }

        /// <summary>
        /// Test hook: the user finishes (approved) or abandons (declined) the PayU page of a pending payment.
        /// </summary>
        public bool CompletePayment(string payuReferenceOrGuid, bool approved)
        {
            lock (Sync)
            {
                var payment = Payments.FirstOrDefault(p => p.PayuReference == payuReferenceOrGuid || p.Guid == payuReferenceOrGuid);
                if (payment == null || payment.Status != "Pending")
                {
                    return false;
                }

                Bills.Settle(this, payment, approved);
                return true;
            }
        }

        /// <summary>
        /// Test hook: a pharmacist validates the patient record (and its dependants) of a user.
        /// </summary>
        public bool ValidatePatient(string email)
        {
            lock (Sync)
            {
                var patients = Patients.Where(p => string.Equals(p.UserEmail, email, StringComparison.OrdinalIgnoreCase)).ToList();
                patients.ForEach(p => p.Validated = true);
                return patients.Count > 0;
            }
        }

        /// <summary>
        /// Test hook: a push notification is sent to a contact now: kept in the contact's history, and due to the device
        /// of each of the contact's active subscriptions.
        /// </summary>
        public void AddNotification(Notification notification)
        {
            lock (Sync)
            {
                Notifications.Add(notification);
                foreach (var subscription in PushSubscriptions.Where(s => s.Active && string.Equals(s.Email, notification.Email, StringComparison.OrdinalIgnoreCase)))
                {
                    subscription.Due.Add(notification);
                }
            }
        }

        /// <summary>
        /// The notifications due to the device holding the push token, oldest first; they are no longer due after this.
        /// </summary>
        public List<Notification> TakeDuePushes(string token)
        {
            lock (Sync)
            {
                var due = new List<Notification>();
                foreach (var subscription in PushSubscriptions.Where(s => s.PushToken == token))
                {
                    due.AddRange(subscription.Due);
                    subscription.Due.Clear();
                }

                return due;
            }
        }
    }
}
