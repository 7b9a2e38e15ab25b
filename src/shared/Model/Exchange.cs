using System.Text.Json.Serialization;

namespace shared
{
    /// <summary>
    /// A client's exchange: what the service receives (In...) and what it sends (Out...), its
    /// state and history, and the transfer tasks that carry it out.
    /// </summary>
    public class Exchange : ILinkedObject
    {
        /// <summary>States in which an exchange waits for an operator; the active list shows them first.</summary>
        public static readonly ExchangeStates[] OperatorNeedStates =
        {
            ExchangeStates.Manual, ExchangeStates.Stopped,
            ExchangeStates.AuthenticationRequired, ExchangeStates.AuthPhoto,
            ExchangeStates.Confirmation, ExchangeStates.Confirmation_DR,
            ExchangeStates.RiskControlFailure, ExchangeStates.RiskControlFailure_DR,
            ExchangeStates.PayError, ExchangeStates.WithdrawUnknownStatus,
            ExchangeStates.WithdrawError, ExchangeStates.WithdrawError_DR,
            ExchangeStates.WithdrawErrorLowReserves, ExchangeStates.WithdrawErrorLowReserves_DR
        };

        /// <summary>
        /// The number clients see for an exchange of the given internal id; the lists filter by
        /// that same ID, so it is the id's text. No id gives an empty text.
        /// </summary>
        public static string BaseToClientID(int? id) => id?.ToString() ?? "";

        public int ID { get; set; }
        public ExchangeStates State { get; set; }
        public DateTime StartStamp { get; set; }
        public DateTime StateStamp { get; set; }
        public string Description { get; set; }
        /// <summary>Which side's sum the client fixed when creating the exchange.</summary>
        public ExchangeCalcSumTypes Method { get; set; }

        public int ClientID { get; set; }
        public Client Client { get; set; }
        public ClientAddress ClientAddress { get; set; }
        /// <summary>Contacts the client left with the exchange.</summary>
        public List<ClientContact> Contacts { get; set; }
        /// <summary>The operator handling the exchange, if any.</summary>
        public Client Manager { get; set; }

        public CurrencyIds InCurrencyID { get; set; }
        public Currency InCurrency { get; set; }
        public PaySystemIds InPaySystemID { get; set; }
        public PaySysInfo InPaySystem { get; set; }
        public decimal InSumValue { get; set; }
        public decimal InCommission { get; set; }

        public CurrencyIds OutCurrencyID { get; set; }
        public Currency OutCurrency { get; set; }
        public PaySystemIds OutPaySystemID { get; set; }
        public PaySysInfo OutPaySystem { get; set; }
        public decimal OutSumValue { get; set; }
        public decimal OutCommission { get; set; }

        public ExchangeProfit Profit { get; set; }
        public List<ExchangeStateLine> StateLines { get; set; }
        public List<TransferTask> TransferTasks { get; set; }
        /// <summary>Black-list records that match the exchange's client, accounts or address.</summary>
        public List<OuterBlackList> BlackNotes { get; set; }
        public List<TagObject> Tags { get; set; }

        [JsonIgnore]
        public string PublicID => BaseToClientID(ID);
        [JsonIgnore]
        public Money InSum => new Money(InSumValue, InCurrencyID, InCurrency);
        [JsonIgnore]
        public Money OutSum => new Money(OutSumValue, OutCurrencyID, OutCurrency);
        [JsonIgnore]
        public ObjectLink Link => new ObjectLink(ObjectLinkTypes.Exchange, ID.ToString()) { LogView = "Обмен " + PublicID };
        [JsonIgnore]
        public string StringID => ID.ToString();
        [JsonIgnore]
        public ObjectLinkTypes TypeId => ObjectLinkTypes.Exchange;
    }

    /// <summary>Which side's sum of an exchange is fixed.</summary>
    public enum ExchangeCalcSumTypes
    {
        BySource = 0,
        ByDest = 1
    }

    /// <summary>One step of an exchange's state history.</summary>
    public class ExchangeStateLine
    {
        public DateTime Stamp { get; set; }
        public ExchangeStates State { get; set; }
        public string StateDescription { get; set; }
    }

    /// <summary>Where the client created the exchange from.</summary>
    public class ClientAddress
    {
        public string IPAddr { get; set; }
    }
}
