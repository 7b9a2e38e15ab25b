using System.Text.Json.Serialization;

namespace shared
{
    /// <summary>
    /// A task to move a sum on a payment system from Source to Dest for an exchange or a balance
    /// adjustment; the transfers made for it are in Transfers.
    /// </summary>
    public class TransferTask : ILinkedObject
    {
        /// <summary>Incoming task types: Dest is the service's managed account.</summary>
        public static readonly TransferTaskTypes[] InTypes =
        {
            TransferTaskTypes.Nominal, TransferTaskTypes.Single, TransferTaskTypes.Multi, TransferTaskTypes.InManual
        };
        /// <summary>Outgoing task types: Source is the service's managed account.</summary>
        public static readonly TransferTaskTypes[] OutTypes =
        {
            TransferTaskTypes.OutManual
        };

        public int ID { get; set; }
        public TransferTaskTypes Type { get; set; }
        public TransferTaskStates State { get; set; }
        public DateTime Stamp { get; set; }
        public bool Deleted { get; set; }
        public string Extras { get; set; }

        public CurrencyIds CurrencyID { get; set; }
        public Currency Currency { get; set; }
        public PaySystemIds PaySystemID { get; set; }
        public PaySysInfo PaySystem { get; set; }

        public int? SourceID { get; set; }
        public PaySysAccount Source { get; set; }
        public int? DestID { get; set; }
        public PaySysAccount Dest { get; set; }
        public decimal SumSource { get; set; }
        public decimal SumDest { get; set; }

        public int? ExchangeID { get; set; }
        public int? BalanceAdjustmentID { get; set; }
        public List<TransferTaskStateLine> StateLines { get; set; }
        public List<Transfer> Transfers { get; set; }
        public List<TagObject> Tags { get; set; }

        [JsonIgnore]
        public string PublicID => ID.ToString();
        [JsonIgnore]
        public ObjectLink Link => new ObjectLink(ObjectLinkTypes.Task, ID.ToString()) { LogView = "Задача " + ID };
        [JsonIgnore]
        public string StringID => ID.ToString();
        [JsonIgnore]
        public ObjectLinkTypes TypeId => ObjectLinkTypes.Task;
    }

    /// <summary>One step of a task's state history.</summary>
    public class TransferTaskStateLine
    {
        public DateTime Stamp { get; set; }
        public TransferTaskStates State { get; set; }
        public string Description { get; set; }
    }
}
