using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace shared
{
    /// <summary>
    /// A manual change of a managed account's balance by DeltaValue, valued at Price in the base
    /// currency.
    /// </summary>
    public class BalanceAdjustment : ILinkedObject
    {
        public int ID { get; set; }
        public DateTime Stamp { get; set; }
        public BalanceAdjustmentTypes Type { get; set; }

        public int AccountID { get; set; }
        public PaySysManagedAccount Account { get; set; }
        public CurrencyIds CurrencyID { get; set; }
        public Currency Currency { get; set; }
        public PaySystemIds PaySystemID { get; set; }
        public PaySysInfo PaySystem { get; set; }
        /// <summary>
        /// Owner of the account.
        /// </summary>
        public int? OwnerID { get; set; }
        public Client Owner { get; set; }
        /// <summary>
        /// Staff member who made the adjustment.
        /// </summary>
        public int? ManagerID { get; set; }
        public Client Manager { get; set; }

        public decimal DeltaValue { get; set; }
        public decimal Price { get; set; }
        public string Description { get; set; }
        public List<TagObject> Tags { get; set; }

        [JsonIgnore]
        public Money Delta => new Money(DeltaValue, Currency);
        [JsonIgnore]
        public ObjectLink Link => new ObjectLink(ObjectLinkTypes.BalanceAdjustment, ID.ToString());
        [JsonIgnore]
        public string StringID => ID.ToString();
        [JsonIgnore]
        public ObjectLinkTypes TypeId => ObjectLinkTypes.BalanceAdjustment;

        /// <summary>
        /// A copy with the adjustment's own fields and ids only; the linked records are left out,
        /// so only the data goes to the server.
        /// </summary>
        public BalanceAdjustment CloneData()
        {
            return new BalanceAdjustment
            {
                ID = ID,
                Stamp = Stamp,
                Type = Type,
                AccountID = AccountID,
                CurrencyID = CurrencyID,
                PaySystemID = PaySystemID,
                OwnerID = OwnerID ?? Owner?.ID,
                ManagerID = ManagerID ?? Manager?.ID,
                DeltaValue = DeltaValue,
                Price = Price,
                Description = Description
            };
        }
    }

    public enum BalanceAdjustmentTypes
    {
        Manual = 0
    }
}
