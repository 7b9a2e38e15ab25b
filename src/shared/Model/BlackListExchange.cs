namespace shared
{
    /// <summary>
    /// Request to black-list everything an exchange names (client, accounts, IP...), with the
    /// reason.
    /// </summary>
    public class BlackListExchange
    {
        public int ExchangeID { get; set; }
        public string Description { get; set; }
    }
}
