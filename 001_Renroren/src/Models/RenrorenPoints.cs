using System;

namespace Renroren.Models
{
    /// <summary>
    /// A shopping transaction and the points it earned.
    /// </summary>
    public class RenrorenPoints
    {
        public string Location { get; set; }

        public DateTime Date { get; set; }

        public int Points { get; set; }

        /// <summary>
        /// Decimal, so currency amounts keep exact cents.
        /// </summary>
        public decimal Spent { get; set; }
    }
}
