namespace shared
{
    /// <summary>
    /// Profit calculation of an exchange: at creation, at the current course and at cost price.
    /// Percept values are fractions (0.0125 is 1.25%); sums are in the base currency.
    /// </summary>
    public class ExchangeProfit
    {
        /// <summary>The exchange's own course: source sum for destination sum.</summary>
        public decimal ExchangeSource { get; set; }
        public decimal ExchangeDest { get; set; }
        public decimal? CreatePercept { get; set; }
        public decimal? CreateProfit { get; set; }
        public decimal? CreateCostPercept { get; set; }
        public decimal? CreateCostProfit { get; set; }

        /// <summary>The current course for the same direction.</summary>
        public decimal NewSumFrom { get; set; }
        public decimal NewSumTo { get; set; }
        public decimal NewProfitCalc { get; set; }
        public decimal NewProfit { get; set; }

        public decimal? SpotInPrice { get; set; }
        public decimal? SpotOutPrice { get; set; }
        public decimal? SpotInPricePay { get; set; }
        public decimal? SpotOutPricePay { get; set; }
        public decimal? SpotInDeltaPercept { get; set; }
        public decimal? SpotOutDeltaPercept { get; set; }
        public decimal? SpotExchangeDeltaPercept { get; set; }

        public decimal? ProfitPricePercept { get; set; }
        public decimal? ProfitPriceSum { get; set; }
        public decimal? ProfitPercept { get; set; }
        public decimal? ProfitSum { get; set; }
        public decimal? CostPercept { get; set; }
        public decimal? CostProfit { get; set; }
    }
}
