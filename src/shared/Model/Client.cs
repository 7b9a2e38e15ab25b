using System.Text.Json.Serialization;

namespace shared
{
    /// <summary>
    /// A client of the service: its card, its login account, contacts and referral program.
    /// </summary>
    public class Client
    {
        public int ID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// A service-owned (internal) client rather than a customer.
        /// </summary>
        public bool Own { get; set; }
        public DateTime Created { get; set; }
        /// <summary>
        /// Total of the client's exchanges, in the base currency.
        /// </summary>
        public decimal ExchangesVolume { get; set; }
        /// <summary>
        /// The referral program the client came through; its Owner is the partner.
        /// </summary>
        public ReferralView Referral { get; set; }
        /// <summary>
        /// The login account; null for a client with no user.
        /// </summary>
        public User User { get; set; }
        public List<ClientContact> Contacts { get; set; }
        /// <summary>
        /// Currency the client's referral profit is counted in.
        /// </summary>
        public Currency ProfitCur { get; set; }
        public CurrencyIds? ProfitCurID { get; set; }

        /// <summary>
        /// Link to the client's own page.
        /// </summary>
        [JsonIgnore]
        public ObjectLink Link => new ObjectLink(ObjectLinkTypes.Client, ID.ToString());
    }

    /// <summary>
    /// One contact of a client: its kind (e-mail, phone, messenger...) and how it is shown.
    /// </summary>
    public class ClientContact
    {
        public string Type { get; set; }
        public string Presentation { get; set; }
    }
}
