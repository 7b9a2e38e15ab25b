using System;

namespace shared
{
    /// <summary>
    /// Asks for the aggregator rates of a direction; with Stamp set, only if newer than it.
    /// </summary>
    public class BestCourseViewRequest
    {
        public int FromId { get; set; }
        public int ToId { get; set; }
        public DateTime Stamp { get; set; }
    }
}
