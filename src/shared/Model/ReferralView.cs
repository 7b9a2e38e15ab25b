namespace shared
{
    /// <summary>
    /// A referral program (partner link) with its profit over the last week and month.
    /// </summary>
    public class ReferralView
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public ReferralTypes Type { get; set; }
        public ObjectLink Link { get; set; }
        /// <summary>
        /// The partner client who owns the referral program.
        /// </summary>
        public Client Owner { get; set; }
        /// <summary>
        /// Profit over the last week, in the owner's profit currency.
        /// </summary>
        public decimal WeekProfit { get; set; }
        /// <summary>
        /// Profit over the last month, in the owner's profit currency.
        /// </summary>
        public decimal MonthProfit { get; set; }
    }

    /// <summary>
    /// Kind of a referral program. The files name none of its members.
    /// </summary>
    public enum ReferralTypes
    {
    }

    public static class XReferralTypes
    {
        /// <summary>
        /// Display text of a referral kind.
        /// </summary>
        public static string ToText(this ReferralTypes type)
        {
            return type.ToString();
        }
    }
}
