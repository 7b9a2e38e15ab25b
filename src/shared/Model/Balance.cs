using System.Text.Json.Serialization;

namespace shared
{
    /// <summary>
    /// An account's balance as read from its payment system.
    /// </summary>
    public class Balance
    {
        public Currency Currency { get; set; }
        public decimal? ReadedValue { get; set; }

        [JsonIgnore]
        public Money Readed => new Money(ReadedValue ?? 0m, Currency);
    }
}
