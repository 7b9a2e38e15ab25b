using System;
using System.Collections.Generic;

namespace shared
{
    /// <summary>
    /// Rates of all exchangers for one direction on the rate aggregator.
    /// </summary>
    public class BestCourseView
    {
        public int FromId { get; set; }
        public int ToId { get; set; }
        public Currency From { get; set; }
        public Currency To { get; set; }
        public string FromName { get; set; }
        public string ToName { get; set; }
        /// <summary>
        /// The aggregator's own ids of the two currencies.
        /// </summary>
        public int FromOuterId { get; set; }
        public int ToOuterId { get; set; }
        public DateTime Stamp { get; set; }
        public List<BestCourseLine> Lines { get; set; }
    }

    public class BestCourseLine
    {
        public int Order { get; set; }
        public string Exchanger { get; set; }
        public decimal FromSum { get; set; }
        public decimal ToSum { get; set; }
        public decimal AvgCommission { get; set; }
        public decimal Reserve { get; set; }
    }
}
