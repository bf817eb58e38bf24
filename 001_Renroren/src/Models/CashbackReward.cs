using System;

namespace Renroren.Models
{
    /// <summary>
    /// A cashback reward issued to the customer.
    /// </summary>
    public class CashbackReward
    {
        public decimal Amount { get; set; }

        /// <summary>
        /// Both dates are nullable, so a reward may carry neither date.
        /// </summary>
        public DateTime? IssueDate { get; set; }

        public DateTime? ExpiryDate { get; set; }
    }
}
