using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace shared
{
    /// <summary>
    /// One of our own payment-system accounts, used to receive and send payments.
    /// </summary>
    public class PaySysManagedAccount : ILinkedObject
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Free-text working mode.
        /// </summary>
        public string Mode { get; set; }

        public PaySysAccount Account { get; set; }
        public PaySystemIds PaySystemID { get; set; }
        public PaySysInfo PaySystem { get; set; }
        public Currency Currency { get; set; }
        public int CredsID { get; set; }
        public PaySysCreds Creds { get; set; }
        public string Provider { get; set; }

        /// <summary>
        /// InActive/OutActive: open to receive/send as calculated; the *Admin ones are the staff
        /// switches.
        /// </summary>
        public bool InActive { get; set; }
        public bool OutActive { get; set; }
        public bool InActiveAdmin { get; set; }
        public bool OutActiveAdmin { get; set; }
        public bool BuyReserveUse { get; set; }
        public bool SellReserveUse { get; set; }
        public bool Checking { get; set; }
        public bool InOutUsingCrossing { get; set; }

        public int InUsingCount { get; set; }
        public int InUsingCountMax { get; set; }
        public int OutUsingCount { get; set; }
        public int OutUsingCountMax { get; set; }
        public int BuyPriority { get; set; }
        public int SellPriority { get; set; }
        public DateTime LastUsing { get; set; }

        /// <summary>
        /// Balance in our books; BlockedValue of it is reserved for running transfers.
        /// ReadedValue is the balance last read from the payment system.
        /// </summary>
        public decimal OperativeValue { get; set; }
        public decimal BlockedValue { get; set; }
        public decimal? ReadedValue { get; set; }
        public List<Balance> Balances { get; set; }

        public List<AccountLimit> Limits { get; set; }
        public List<TagObject> Tags { get; set; }

        [JsonIgnore]
        public Money Operative => new Money(OperativeValue, Currency);
        [JsonIgnore]
        public Money Blocked => new Money(BlockedValue, Currency);
        /// <summary>
        /// The part of the balance that is not blocked.
        /// </summary>
        [JsonIgnore]
        public Money Free => new Money(OperativeValue - BlockedValue, Currency);

        [JsonIgnore]
        public ObjectLink Link => new ObjectLink(ObjectLinkTypes.Manual, "/managedaccount/" + ID);
        [JsonIgnore]
        public string StringID => ID.ToString();
        [JsonIgnore]
        public ObjectLinkTypes TypeId => ObjectLinkTypes.Account;
    }
}
