using System.Text.Json.Serialization;

namespace shared
{
    /// <summary>
    /// One operation of a profit calculation (an exchange or a balance adjustment): what came in,
    /// what went out, its cost and profit.
    /// </summary>
    public class CostCalculationLine
    {
        public int ID { get; set; }
        public DateTime Stamp { get; set; }
        public int? ExchangeID { get; set; }
        public int? BalanceAdjustmentID { get; set; }
        public Currency InCurrency { get; set; }
        public Money InLineSum { get; set; }
        public Currency OutCurrency { get; set; }
        public Money OutLineSum { get; set; }
        public decimal CostValue { get; set; }
        public decimal ProfitValue { get; set; }
        public Currency CostCurrency { get; set; }
        /// <summary>
        /// The income of this line has been used up by later lines.
        /// </summary>
        public bool Spent { get; set; }
        /// <summary>
        /// Earlier incomes this line's outgo was taken from.
        /// </summary>
        public List<CostCalculationLineSource> Sources { get; set; }

        /// <summary>
        /// The exchange of the line, or else its balance adjustment.
        /// </summary>
        [JsonIgnore]
        public ObjectLink OperationLink => ExchangeID.HasValue
            ? new ObjectLink(ObjectLinkTypes.Exchange, ExchangeID.Value.ToString())
            : new ObjectLink(ObjectLinkTypes.BalanceAdjustment, BalanceAdjustmentID?.ToString());
    }

    /// <summary>
    /// The part of a line's outgo taken from one earlier income line, and its cost.
    /// </summary>
    public class CostCalculationLineSource
    {
        public int SourceID { get; set; }
        public decimal Sum { get; set; }
        public decimal Cost { get; set; }
    }
}
