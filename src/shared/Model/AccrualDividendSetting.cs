namespace shared
{
    /// <summary>
    /// A payout setting: whose balance pays, how much, how often, and to whom (Lines).
    /// </summary>
    public class AccrualDividendSetting
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Active { get; set; }
        public bool IsPeriodic { get; set; }
        /// <summary>
        /// Payout may take the owner's balance below zero.
        /// </summary>
        public bool PossibleNegativeBalance { get; set; }
        public AccrualTypes Type { get; set; }
        /// <summary>
        /// The client whose balance pays; 0 for none yet.
        /// </summary>
        public int OwnerID { get; set; }
        public Client Owner { get; set; }
        /// <summary>
        /// A periodic payout runs every PeriodCount Periods from StartTime.
        /// </summary>
        public int PeriodCount { get; set; }
        public templates.TimePeriods Period { get; set; }
        public DateTime StartTime { get; set; }
        public decimal Sum { get; set; }
        public CurrencyIds CurrencyID { get; set; }
        public Currency Currency { get; set; }
        public IEnumerable<AccrualDividendSettingLine> Lines { get; set; }
    }
}
