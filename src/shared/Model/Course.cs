using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace shared
{
    /// <summary>
    /// Base of records identified by a key of type T.
    /// </summary>
    public class ReferenceObject<T>
    {
        public T ID { get; set; }
    }

    /// <summary>
    /// Settings of one exchange direction (From to To) and its current rate. Rates are factors:
    /// the number of To units given for one From unit.
    /// </summary>
    public class Course : ReferenceObject<int>
    {
        public CurrencyIds FromID { get; set; }
        public Currency From { get; set; }
        public CurrencyIds ToID { get; set; }
        public Currency To { get; set; }

        /// <summary>
        /// Shown rate base: a fixed amount of From (BaseSource) or of To (BaseDest); the other one
        /// is 0.
        /// </summary>
        public decimal BaseSource { get; set; }
        public decimal BaseDest { get; set; }

        /// <summary>
        /// Bounds of the factor.
        /// </summary>
        public decimal MinCourse { get; set; }
        public decimal MaxCourse { get; set; }

        /// <summary>
        /// Profits are fractions (0.01 is 1 %).
        /// </summary>
        public decimal MinProfit { get; set; }
        public decimal MinProfitDirReverse { get; set; }
        public decimal MinProfitDirMatch { get; set; }
        public decimal CrossMinProfit { get; set; }
        public decimal CrossMinProfitDirReverse { get; set; }
        public decimal CrossMinProfitDirMatch { get; set; }
        public decimal TargetProfit { get; set; }
        public decimal BigProfit { get; set; }
        public decimal ProtectiveProfit { get; set; }

        /// <summary>
        /// Step of a factor change.
        /// </summary>
        public decimal SizeStep { get; set; }
        public decimal BlackFactor { get; set; }

        /// <summary>
        /// Active as calculated by the system; ActiveAdmin is the staff switch.
        /// </summary>
        public bool Active { get; set; }
        public bool ActiveAdmin { get; set; }
        /// <summary>
        /// The rate is set by hand (Actual) instead of being calculated.
        /// </summary>
        public bool ManualManaging { get; set; }
        public int SortOrder { get; set; }

        public CourseValue Actual { get; set; }
        /// <summary>
        /// Rate history.
        /// </summary>
        public List<CourseLine> Lines { get; set; }

        /// <summary>
        /// True when every setting (and, with manual managing, the hand-set rate) equals the other
        /// course's.
        /// </summary>
        public bool IsEqual(Course other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            bool same = ID == other.ID
                && FromID == other.FromID
                && ToID == other.ToID
                && BaseSource == other.BaseSource
                && BaseDest == other.BaseDest
                && MinCourse == other.MinCourse
                && MaxCourse == other.MaxCourse
                && MinProfit == other.MinProfit
                && MinProfitDirReverse == other.MinProfitDirReverse
                && MinProfitDirMatch == other.MinProfitDirMatch
                && CrossMinProfit == other.CrossMinProfit
                && CrossMinProfitDirReverse == other.CrossMinProfitDirReverse
                && CrossMinProfitDirMatch == other.CrossMinProfitDirMatch
                && TargetProfit == other.TargetProfit
                && BigProfit == other.BigProfit
                && ProtectiveProfit == other.ProtectiveProfit
                && SizeStep == other.SizeStep
                && BlackFactor == other.BlackFactor
                && ActiveAdmin == other.ActiveAdmin
                && ManualManaging == other.ManualManaging
                && SortOrder == other.SortOrder;
            if (!same)
                return false;
            if (!ManualManaging)
                return true;
            if (Actual == null || other.Actual == null)
                return Actual == null && other.Actual == null;
            return Actual.SumFrom == other.Actual.SumFrom
                && Actual.SumTo == other.Actual.SumTo
                && Actual.Factor == other.Actual.Factor;
        }

        /// <summary>
        /// Profit (as a fraction) of exchanging one unit of from for factor units of to: what is
        /// received is valued at from's current price, what is given at destPrice (to's current
        /// price when not given). 0 when from has no price.
        /// </summary>
        public static decimal ProfitByFactor(CurInfo from, CurInfo to, decimal factor, decimal? destPrice = null)
        {
            decimal fromPrice = from?.Price ?? 0m;
            decimal toPrice = destPrice ?? to?.Price ?? 0m;
            if (fromPrice <= 0m)
                return 0m;
            return 1m - factor * toPrice / fromPrice;
        }

        /// <summary>
        /// The factor that gives the profit (a fraction) with the same valuation as
        /// ProfitByFactor. Null when the destination has no price.
        /// </summary>
        public static decimal? FactorByProfit(CurInfo from, CurInfo to, decimal profit, decimal? destPrice = null)
        {
            decimal fromPrice = from?.Price ?? 0m;
            decimal toPrice = destPrice ?? to?.Price ?? 0m;
            if (toPrice <= 0m)
                return null;
            return fromPrice * (1m - profit) / toPrice;
        }
    }

    /// <summary>
    /// A rate: SumFrom units of From are exchanged for SumTo units of To, Factor = SumTo / SumFrom.
    /// For hand editing, set one of SumFromCalc, SumToCalc or FactorCalc and call Calc.
    /// </summary>
    public class CourseValue
    {
        public decimal SumFrom { get; set; }
        public decimal SumTo { get; set; }
        public decimal Factor { get; set; }
        public DateTime Stamp { get; set; }

        [JsonIgnore]
        public decimal? SumFromCalc { get; set; }
        [JsonIgnore]
        public decimal? SumToCalc { get; set; }
        [JsonIgnore]
        public decimal? FactorCalc { get; set; }

        /// <summary>
        /// Applies the entered value and recomputes the rest. A new amount keeps the other amount
        /// and changes the factor; a new factor keeps the base side (the side equal to 1, else
        /// From) and recomputes the other amount.
        /// </summary>
        public void Calc()
        {
            if (SumFromCalc.HasValue)
            {
                SumFrom = SumFromCalc.Value;
                if (SumFrom != 0m)
                    Factor = SumTo / SumFrom;
            }
            else if (SumToCalc.HasValue)
            {
                SumTo = SumToCalc.Value;
                if (SumFrom != 0m)
                    Factor = SumTo / SumFrom;
            }
            else if (FactorCalc.HasValue)
            {
                Factor = FactorCalc.Value;
                if (SumTo == 1m && SumFrom != 1m && Factor != 0m)
                    SumFrom = SumTo / Factor;
                else
                {
                    if (SumFrom == 0m)
                        SumFrom = 1m;
                    SumTo = SumFrom * Factor;
                }
            }
            SumFromCalc = null;
            SumToCalc = null;
            FactorCalc = null;
        }

        /// <summary>
        /// True when both amounts and the factor are positive and the factor matches the amounts.
        /// </summary>
        public bool Check()
        {
            if (SumFrom <= 0m || SumTo <= 0m || Factor <= 0m)
                return false;
            decimal factor = SumTo / SumFrom;
            return Math.Abs(factor - Factor) <= Factor * 0.000001m;
        }
    }

    /// <summary>
    /// One point of a course's rate history.
    /// </summary>
    public class CourseLine
    {
        public DateTime Stamp { get; set; }
        public decimal Factor { get; set; }
    }
}
