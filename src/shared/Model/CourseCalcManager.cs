using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Serialization;

namespace shared
{
    /// <summary>
    /// A row of the course list: the calculation plus its place among competitors, with helpers
    /// for editing the profits as percent text.
    /// </summary>
    public class CourseCalcManager : CourseCalc, ILinkedObject
    {
        /// <summary>
        /// Position among competitors (1 is the leader).
        /// </summary>
        public int Position { get; set; }
        /// <summary>
        /// Profit at the leader's rate (a fraction).
        /// </summary>
        public decimal LiderProfit { get; set; }
        /// <summary>
        /// Profit (a fraction) of the new factor at the current price and at the cost price of the
        /// destination; the list orders by them ("% Р", "% Ф").
        /// </summary>
        public decimal CalcProfit { get; set; }
        public decimal NewProfit { get; set; }
        public bool BlackedPresent { get; set; }
        /// <summary>
        /// The course's current direction.
        /// </summary>
        public CourseDirects Direct { get; set; }

        public List<TagObject> Tags { get; set; }

        [JsonIgnore]
        public string StringID => Course?.ID.ToString();
        [JsonIgnore]
        public ObjectLinkTypes TypeId => ObjectLinkTypes.Course;

        [JsonIgnore]
        public CourseValue Actual => Course?.Actual;

        /// <summary>
        /// Target profit as percent text, e.g. "1.50"; setting text that is not a number changes
        /// nothing.
        /// </summary>
        [JsonIgnore]
        public string TargetProfitEdit
        {
            get => Course == null ? "" : percent(Course.TargetProfit);
            set
            {
                var v = parse(value);
                if (Course != null && v.HasValue)
                    Course.TargetProfit = v.Value / 100m;
            }
        }

        /// <summary>
        /// The minimum profit for the direction (undefined: the course's own) as percent text.
        /// </summary>
        public string GetMinProfit(CourseDirects direct)
        {
            if (Course == null)
                return "";
            switch (resolve(direct))
            {
                case CourseDirects.backward:
                    return percent(Course.MinProfitDirReverse);
                case CourseDirects.directed:
                    return percent(Course.MinProfitDirMatch);
                default:
                    return percent(Course.MinProfit);
            }
        }

        public void SetMinProfit(string value, CourseDirects direct)
        {
            var v = parse(value);
            if (Course == null || !v.HasValue)
                return;
            switch (resolve(direct))
            {
                case CourseDirects.backward:
                    Course.MinProfitDirReverse = v.Value / 100m;
                    break;
                case CourseDirects.directed:
                    Course.MinProfitDirMatch = v.Value / 100m;
                    break;
                default:
                    Course.MinProfit = v.Value / 100m;
                    break;
            }
        }

        public string GetCrossMinProfit(CourseDirects direct)
        {
            if (Course == null)
                return "";
            switch (resolve(direct))
            {
                case CourseDirects.backward:
                    return percent(Course.CrossMinProfitDirReverse);
                case CourseDirects.directed:
                    return percent(Course.CrossMinProfitDirMatch);
                default:
                    return percent(Course.CrossMinProfit);
            }
        }

        public void SetCrossMinProfit(string value, CourseDirects direct)
        {
            var v = parse(value);
            if (Course == null || !v.HasValue)
                return;
            switch (resolve(direct))
            {
                case CourseDirects.backward:
                    Course.CrossMinProfitDirReverse = v.Value / 100m;
                    break;
                case CourseDirects.directed:
                    Course.CrossMinProfitDirMatch = v.Value / 100m;
                    break;
                default:
                    Course.CrossMinProfit = v.Value / 100m;
                    break;
            }
        }

        CourseDirects resolve(CourseDirects direct) => direct == CourseDirects.undefined ? Direct : direct;

        static string percent(decimal fraction) => (fraction * 100m).ToString("F2", CultureInfo.InvariantCulture);

        /// <summary>
        /// Parses a number typed with '.' or ',' as the decimal separator.
        /// </summary>
        static decimal? parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            if (decimal.TryParse(text.Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out var v))
                return v;
            return null;
        }
    }
}
