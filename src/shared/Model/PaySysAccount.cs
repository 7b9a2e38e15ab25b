using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace shared
{
    /// <summary>
    /// An account in a payment system (a client's or one of ours).
    /// </summary>
    public class PaySysAccount : ILinkedObject
    {
        public int ID { get; set; }
        public PaySystemIds PaySystemID { get; set; }
        public PaySysInfo PaySystem { get; set; }
        public CurrencyIds? CurrencyID { get; set; }
        public Currency Currency { get; set; }
        public int? ClientID { get; set; }
        public Client Client { get; set; }

        public string Record { get; set; }
        public string SubRecord { get; set; }
        /// <summary>
        /// The record as the payment system shows it, when it differs from Record.
        /// </summary>
        public string ExtRecord { get; set; }
        public string ExtSubRecord { get; set; }
        public bool Authorized { get; set; }

        /// <summary>
        /// Extra fields of the account. ExtInfoData holds them as stored (a JSON array);
        /// DeserializeExtInfo expands it into ExtInfo.
        /// </summary>
        public List<AccountExtInfo> ExtInfo { get; set; }
        public string ExtInfoData { get; set; }

        public List<AccountClientBalance> ClientBalances { get; set; }
        public List<TagObject> Tags { get; set; }

        [JsonIgnore]
        public ObjectLink Link => new ObjectLink(ObjectLinkTypes.Account, ID.ToString());
        [JsonIgnore]
        public string StringID => ID.ToString();
        [JsonIgnore]
        public ObjectLinkTypes TypeId => ObjectLinkTypes.Account;

        static readonly JsonSerializerOptions extInfoOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        /// <summary>
        /// Fills ExtInfo from ExtInfoData when ExtInfo is empty. Data that is not a JSON array of
        /// fields leaves ExtInfo as it was.
        /// </summary>
        public void DeserializeExtInfo()
        {
            if (ExtInfo?.Count > 0 || string.IsNullOrWhiteSpace(ExtInfoData))
                return;
            try
            {
                ExtInfo = JsonSerializer.Deserialize<List<AccountExtInfo>>(ExtInfoData, extInfoOptions) ?? ExtInfo;
            }
            catch (JsonException)
            {
            }
        }
    }

    /// <summary>
    /// A client's balance on the account.
    /// </summary>
    public class AccountClientBalance
    {
        public int ClientID { get; set; }
        public decimal Value { get; set; }
    }
}
