using System.Text.Json.Serialization;

namespace shared
{
    /// <summary>
    /// A black list entry: the client, account, exchange, IP or contact it bars, and who made it.
    /// Only the ID fields are stored; the linked objects come back filled for display.
    /// </summary>
    public class BlackList : ILinkedObject
    {
        public int ID { get; set; }
        public DateTime Stamp { get; set; }
        public int? ClientID { get; set; }
        public Client Client { get; set; }
        public int? AccountID { get; set; }
        public PaySysAccount Account { get; set; }
        public int? SourceAccountID { get; set; }
        public PaySysAccount SourceAccount { get; set; }
        public int? ExchangeID { get; set; }
        public Exchange Exchange { get; set; }
        public string IPAddr { get; set; }
        public string Contact { get; set; }
        public string Description { get; set; }
        public int? ManagerID { get; set; }
        /// <summary>
        /// The operator who made the entry.
        /// </summary>
        public Client Manager { get; set; }
        /// <summary>
        /// How many times the entry has matched.
        /// </summary>
        public int Count { get; set; }
        public List<TagObject> Tags { get; set; }

        [JsonIgnore]
        public string StringID => ID.ToString();
        /// <summary>
        /// No link type names a black list entry.
        /// </summary>
        [JsonIgnore]
        public ObjectLinkTypes TypeId => ObjectLinkTypes.None;
    }
}
