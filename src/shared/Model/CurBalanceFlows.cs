using System;

namespace shared
{
    /// <summary>
    /// A currency's balance, price and flows over one time slot ending at TimeEnd.
    /// </summary>
    public class CurBalanceFlows
    {
        public DateTime TimeEnd { get; set; }
        public decimal Price { get; set; }
        public decimal Balance { get; set; }
        /// <summary>
        /// Balance read from the payment systems, when known.
        /// </summary>
        public decimal? Readed { get; set; }
        public decimal InAmount { get; set; }
        public decimal OutAmount { get; set; }
    }
}
