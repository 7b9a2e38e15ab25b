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
        /// Reserve direction of each side's currency.
        /// </summary>
        public BalanceDirects SourceDirect { get; set; }
        public BalanceDirects DestDirect { get; set; }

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
        /// The cross profit took part in the minimum profit.
        /// </summary>
        public bool CrossProfitUsed { get; set; }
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
        /// <summary>
        /// Reserve state of the side: the source side receives, the destination side sends.
        /// </summary>
        public ReserveState ReserveStateReceive { get; set; }
        public ReserveState ReserveStateSend { get; set; }
    }

    /// <summary>
    /// Reserve direction of a course side, with the values of Currency.BalanceDirect: the pages
    /// draw Input with the icon the course list gives a released reserve (backward) and Onput
    /// with the one it gives a collected reserve (directed).
    /// </summary>
    public enum BalanceDirects
    {
        Input = BalanceDirect.backward,
        Normal = BalanceDirect.normal,
        Onput = BalanceDirect.directed
    }
}
