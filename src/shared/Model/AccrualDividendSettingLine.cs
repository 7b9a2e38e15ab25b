namespace shared
{
    /// <summary>
    /// One receiver of a payout setting: a fixed sum in the setting's currency or a percent.
    /// </summary>
    public class AccrualDividendSettingLine
    {
        public int ID { get; set; }
        public int ReceiverID { get; set; }
        public Client Receiver { get; set; }
        public AccrualLineTypes Type { get; set; }
        /// <summary>
        /// The sum (Fixed) or the percent (Percent).
        /// </summary>
        public decimal Value { get; set; }
        /// <summary>
        /// Currency the receiver is paid in; 0 for none chosen yet.
        /// </summary>
        public CurrencyIds CurrencyID { get; set; }
        public Currency Currency { get; set; }
    }

    public enum AccrualLineTypes
    {
        Fixed,
        Percent
    }
}
