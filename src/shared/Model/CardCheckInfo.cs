using templates;

namespace shared
{
    /// <summary>
    /// What is known of a bank card (by its number, ID). Code and Description carry the outcome
    /// of the check.
    /// </summary>
    public class CardCheckInfo : Result
    {
        public string ID { get; set; }
        public string CountryISO { get; set; }
        public string BankName { get; set; }
    }
}
