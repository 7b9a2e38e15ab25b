namespace shared
{
    /// <summary>
    /// A profit calculation over a period: turnover, cost and profit of an owner's operations, line
    /// by line. Lines may hold only a first portion of Count.
    /// </summary>
    public class CostCalculation
    {
        public int ID { get; set; }
        public ObjectLinkTypes TypeId { get; set; }
        public DateTime Begin { get; set; }
        public DateTime End { get; set; }
        public decimal Stream { get; set; }
        public decimal Cost { get; set; }
        public decimal Profit { get; set; }
        /// <summary>
        /// Profit as a percent of cost.
        /// </summary>
        public decimal ProfitPercept { get; set; }
        public string State { get; set; }
        public Client Owner { get; set; }
        public Client ProfitReceiver { get; set; }
        /// <summary>
        /// Number of lines in the whole calculation.
        /// </summary>
        public int Count { get; set; }
        public IEnumerable<CostCalculationLine> Lines { get; set; }
    }
}
