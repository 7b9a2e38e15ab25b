namespace shared
{
    /// <summary>
    /// Name of a payment-system login, for choosing one.
    /// </summary>
    public class PaySysCredsHead
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }
}
