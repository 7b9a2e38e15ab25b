using System.Collections.Generic;
using System.Text.Json.Serialization;
using templates;

namespace shared
{
    /// <summary>
    /// A kind of account limit: Amount per PeriodCount Periods.
    /// </summary>
    public class AccountLimitSetting : ILinkedObject
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public decimal Amount { get; set; }
        public LimitTypes Type { get; set; }
        public TimePeriods Period { get; set; }
        public long PeriodCount { get; set; }
        public bool Deleted { get; set; }
        public List<TagObject> Tags { get; set; }

        [JsonIgnore]
        public string StringID => ID.ToString();
        [JsonIgnore]
        public ObjectLinkTypes TypeId => ObjectLinkTypes.None;
    }

    /// <summary>
    /// What an account limit counts.
    /// </summary>
    public enum LimitTypes
    {
        Incoming = 0,
        Outgoing = 1
    }
}
