using System;

namespace shared
{
    /// <summary>
    /// A ring of three exchanges (First to Second to Third and back) with its profit.
    /// </summary>
    public class CourseRing
    {
        public int ID { get; set; }
        public CurPrice First { get; set; }
        public CurPrice Second { get; set; }
        public CurPrice Third { get; set; }
        public int FlowSteps { get; set; }
        public decimal FlowMinProfit { get; set; }
        public decimal FlowMaxProfit { get; set; }
        /// <summary>
        /// Profits are fractions.
        /// </summary>
        public decimal Profit { get; set; }
        public decimal InnerProfit { get; set; }
        /// <summary>
        /// Age of the ring.
        /// </summary>
        public TimeSpan Old { get; set; }
    }
}
