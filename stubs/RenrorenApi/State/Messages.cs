// Stand-in for the retailer's REST API: reset-password OTPs, messages "sent" (outbox), push subscriptions and notifications.
using System;
using System.Collections.Generic;

namespace RenrorenApi.State
{
    public class Otp
    {
        public string SessionId { get; set; }

        /// <summary>What the user typed: email, ClubCard number or SA ID number.</summary>
        public string Input { get; set; }

        public string CustomerId { get; set; }

        public string Code { get; set; }

        public DateTime ExpiresAt { get; set; }

        public int Sends { get; set; }

        public int FailedAttempts { get; set; }

        public bool Validated { get; set; }

        public bool Used { get; set; }
    }

    /// <summary>
    /// An SMS or email the API would have sent (OTPs, reset links, usernames).
    /// </summary>
    public class OutboxMessage
    {
        /// <summary>"sms" or "email".</summary>
        public string Channel { get; set; }

        public string To { get; set; }

        public string Text { get; set; }

        /// <summary>The OTP or link the message carries.</summary>
        public string Code { get; set; }

        public DateTime Sent { get; set; } = DateTime.Now;
    }

    public class PushSubscription
    {
        public string PnsId { get; set; }

        public string DeviceId { get; set; }

        public string ContactId { get; set; }

        public string Email { get; set; }

        public string PushToken { get; set; }

        public string Platform { get; set; }

        public bool Active { get; set; } = true;

        // Notifications sent to this subscription that its device has not fetched yet.
        public List<Notification> Due { get; set; } = new List<Notification>();
    }

    public class Notification
    {
        public string Email { get; set; }

        public string Title { get; set; }

        public string Body { get; set; }

        public DateTime Date { get; set; } = DateTime.Now;

        public int HoursAgo { set => Date = DateTime.Now.AddHours(-value); }

        public string Category { get; set; }

        public string ExternalWebLink { get; set; }

        public string InternalScreenLink { get; set; }
    }
}
