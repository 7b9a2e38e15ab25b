namespace shared
{
    /// <summary>
    /// One movement of a client's balance: the change, the balance after it, and what caused it.
    /// </summary>
    public class BalanceClientView
    {
        public DateTime Stamp { get; set; }
        /// <summary>
        /// The client the movement belongs to; the balance history tab filters on it.
        /// </summary>
        public int ClientID { get; set; }
        public string AccountRecord { get; set; }
        public Currency Currency { get; set; }
        public string CurLongName { get; set; }
        public decimal Delta { get; set; }
        /// <summary>
        /// Balance after the movement.
        /// </summary>
        public decimal Value { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The exchange that caused the movement; when null, Link names the cause.
        /// </summary>
        public int? ExchangeID { get; set; }
        public ObjectLink Link { get; set; }
    }
}
