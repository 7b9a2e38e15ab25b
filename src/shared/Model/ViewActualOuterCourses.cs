using System;

namespace shared
{
    /// <summary>
    /// A competitor's current rate for a direction (or, with a negative DomainID, one of the
    /// system's own lines: -1 the current rate, -2 the new rate, -3 the zero-profit rate).
    /// </summary>
    public class ViewActualOuterCourses
    {
        public int DomainID { get; set; }
        public OuterCourseDomain Domain { get; set; }
        /// <summary>
        /// Row name, also used as the row's css class for the own lines.
        /// </summary>
        public string Name { get; set; }
        public bool Blacked { get; set; }

        public decimal? SumFrom { get; set; }
        public decimal? SumTo { get; set; }
        public decimal? Factor { get; set; }
        public decimal? AverageFactor { get; set; }
        public float? Reserve { get; set; }
        public float? AverageReserve { get; set; }
        public DateTime Stamp { get; set; }
    }

    /// <summary>
    /// An exchanger (or other rate source) that publishes rates.
    /// </summary>
    public class OuterCourseDomain
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Group { get; set; }
    }
}
