using System.Text.Json.Serialization;

namespace shared
{
    /// <summary>
    /// A payment operation on a payment system, from Source to Dest, possibly bound to the
    /// transfer task it carries out.
    /// </summary>
    public class Transfer : ILinkedObject
    {
        public int ID { get; set; }
        /// <summary>The payment system's own number of the operation.</summary>
        public string OperationID { get; set; }
        public DateTime Stamp { get; set; }
        public TransferStates State { get; set; }
        public string Description { get; set; }

        public CurrencyIds CurrencyID { get; set; }
        public Currency Currency { get; set; }
        public PaySystemIds PaySystemID { get; set; }
        public PaySysInfo PaySystem { get; set; }

        public int? SourceID { get; set; }
        public PaySysAccount Source { get; set; }
        public int? DestID { get; set; }
        public PaySysAccount Dest { get; set; }
        /// <summary>Sum sent from Source and sum received by Dest (after the system's fee).</summary>
        public decimal SumSource { get; set; }
        public decimal SumDest { get; set; }

        public int? TaskID { get; set; }
        public TransferTask Task { get; set; }
        public List<TagObject> Tags { get; set; }

        [JsonIgnore]
        public ObjectLink Link => new ObjectLink(ObjectLinkTypes.Transfer, ID.ToString());
        [JsonIgnore]
        public string StringID => ID.ToString();
        [JsonIgnore]
        public ObjectLinkTypes TypeId => ObjectLinkTypes.Transfer;
    }
}
