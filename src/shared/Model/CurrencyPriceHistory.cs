using System;
using System.Collections.Generic;

namespace shared
{
    /// <summary>
    /// How a currency's cost price was built: the reserve at a point in time and the purchases
    /// since then.
    /// </summary>
    public class CurrencyPriceHistory
    {
        public decimal Reserve { get; set; }
        public DateTime ReserveStamp { get; set; }
        /// <summary>
        /// Price of the reserve at ReserveStamp.
        /// </summary>
        public decimal? Price { get; set; }
        public List<CurrencyPriceHistoryLine> Buys { get; set; }
        public decimal Sum { get; set; }
        public decimal SumCost { get; set; }
        public decimal SumProfit { get; set; }
    }

    /// <summary>
    /// One purchase of the currency: by an exchange or by a balance adjustment.
    /// </summary>
    public class CurrencyPriceHistoryLine
    {
        public int ID { get; set; }
        public DateTime Stamp { get; set; }
        public decimal InLineSumValue { get; set; }
        public decimal CostValue { get; set; }
        public decimal ProfitValue { get; set; }
        public int? ExchangeID { get; set; }
        public int? BalanceAdjustmentID { get; set; }
    }
}
