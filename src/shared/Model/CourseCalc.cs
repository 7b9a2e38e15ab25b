using System.Collections.Generic;

namespace shared
{
    /// <summary>
    /// The calculated state of a course: its settings, both currencies' info, the new factor and
    /// the competitors' rates.
    /// </summary>
    public class CourseCalc
    {
        public Course Course { get; set; }
        public CourseCalcSide Source { get; set; }
        public CourseCalcSide Dest { get; set; }

        /// <summary>
        /// Factor the calculation arrived at.
        /// </summary>
        public decimal NewFactor { get; set; }
        /// <summary>
        /// Minimum profit in force (a fraction).
        /// </summary>
        public decimal MinProfit { get; set; }
        public decimal? CrossProfit { get; set; }
        /// <summary>
        /// The factor was shifted to the maximum allowed; ShiftedProfit is the profit there.
        /// </summary>
        public bool ShiftedMaxFactor { get; set; }
        public decimal? ShiftedProfit { get; set; }

        public List<ViewActualOuterCourses> Outers { get; set; }

        public string NoActiveReason { get; set; }
        /// <summary>
        /// Link to the direction on the rate aggregator.
        /// </summary>
        public string BestLink { get; set; }
        /// <summary>
        /// HTML trace of the calculation.
        /// </summary>
        public string Debug { get; set; }
    }

    /// <summary>
    /// One side (source or destination currency) of a course calculation.
    /// </summary>
    public class CourseCalcSide
    {
        public CurInfo Info { get; set; }
    }
}
