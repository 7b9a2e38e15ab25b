namespace shared
{
    /// <summary>
    /// Switches of the site (payouts, new exchanges, background processes) and the reserve
    /// estimates in the base currency.
    /// </summary>
    public class SiteSettings
    {
        public bool ActiveOut { get; set; }
        public bool ActiveCreateExchange { get; set; }
        public bool ActiveProcess { get; set; }
        public decimal Reserves { get; set; }
        public decimal ReservesAll { get; set; }
        public decimal ReadedReserves { get; set; }
    }
}
