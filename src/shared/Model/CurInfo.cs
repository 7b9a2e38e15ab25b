using System;
using System.Collections.Generic;
using shared.client;

namespace shared
{
    /// <summary>
    /// A currency with its current reserves, prices and, when loaded, its exchange flows.
    /// </summary>
    public class CurInfo
    {
        public Currency Currency { get; set; }

        /// <summary>
        /// Whole reserve of the currency.
        /// </summary>
        public decimal ReserveAll { get; set; }
        /// <summary>
        /// Reserve available to receive.
        /// </summary>
        public decimal ReserveReceive { get; set; }
        /// <summary>
        /// Reserve available to send.
        /// </summary>
        public decimal ReserveSend { get; set; }
        /// <summary>
        /// Reserve shown to clients.
        /// </summary>
        public decimal Reserve { get; set; }

        public ReserveState ReserveState { get; set; }
        public ReserveState ReserveStateReceive { get; set; }
        public ReserveState ReserveStateSend { get; set; }

        /// <summary>
        /// Current price of one unit in PriceCurrency.
        /// </summary>
        public decimal? Price { get; set; }
        /// <summary>
        /// Estimated (cost) price of one unit in PriceCurrency.
        /// </summary>
        public decimal? HistoryPrice { get; set; }
        public decimal? CostPrice { get; set; }
        public Currency PriceCurrency { get; set; }

        /// <summary>
        /// Number of accounts open to receive and to send.
        /// </summary>
        public int InAccounts { get; set; }
        public int OutAccounts { get; set; }

        /// <summary>
        /// Exchanges paid in with this currency (their InCurrency), a line per currency given out
        /// for it, and the totals over them.
        /// </summary>
        public List<CurrencyFlow> InFlow { get; set; }
        public CurrencyFlow InFlowSum { get; set; }
        /// <summary>
        /// Exchanges paid out in this currency (their OutCurrency), a line per currency paid in,
        /// and the totals over them.
        /// </summary>
        public List<CurrencyFlow> OutFlow { get; set; }
        public CurrencyFlow OutFlowSum { get; set; }
    }
}

namespace shared.client
{
    /// <summary>
    /// Exchange volume between a currency and one counterpart over a period (or the totals of
    /// such lines, with InCurrency/OutCurrency unset).
    /// </summary>
    public class CurrencyFlow
    {
        public DateTime Begin { get; set; }
        public DateTime End { get; set; }

        public CurrencyIds? InCurrencyID { get; set; }
        public Currency InCurrency { get; set; }
        public CurrencyIds? OutCurrencyID { get; set; }
        public Currency OutCurrency { get; set; }
        public int? CourseID { get; set; }

        public decimal Sum { get; set; }
        public decimal AverageSum { get; set; }
        /// <summary>
        /// Share of the whole flow, in percent.
        /// </summary>
        public decimal Percept { get; set; }
        /// <summary>
        /// Profit as a fraction (0.0125 is 1.25 %).
        /// </summary>
        public decimal Profit { get; set; }
        /// <summary>
        /// Profit of the leading competitor as a fraction.
        /// </summary>
        public decimal LiderProfit { get; set; }
        public int CoursePosition { get; set; }
    }
}
