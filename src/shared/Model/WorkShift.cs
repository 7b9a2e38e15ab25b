using System.Globalization;
using System.Text.Json.Serialization;

namespace shared
{
    /// <summary>
    /// One shift of a work shift group: it starts Shift after the start of the group's cycle and
    /// lasts Span; ClientID is its operator.
    /// </summary>
    public class WorkShift
    {
        public int GroupId { get; set; }
        public string Name { get; set; }
        public TimeSpan Shift { get; set; }
        public TimeSpan Span { get; set; }
        /// <summary>
        /// The operator; 0 for none chosen.
        /// </summary>
        public int ClientID { get; set; }
        /// <summary>
        /// Marked for deletion; the group save removes it.
        /// </summary>
        public bool Deleted { get; set; }

        /// <summary>
        /// Shift as text for editing, in hours and minutes ("36:00").
        /// </summary>
        [JsonIgnore]
        public string ShiftTxt
        {
            get { return FormatSpan(Shift); }
            set
            {
                if (TryParseSpan(value, out TimeSpan span))
                    Shift = span;
            }
        }

        /// <summary>
        /// Span as text for editing, in hours and minutes ("12:00").
        /// </summary>
        [JsonIgnore]
        public string SpanTxt
        {
            get { return FormatSpan(Span); }
            set
            {
                if (TryParseSpan(value, out TimeSpan span))
                    Span = span;
            }
        }

        /// <summary>
        /// Whole hours (past 24 if need be) and minutes, e.g. 1 day 12 hours gives "36:00".
        /// </summary>
        public static string FormatSpan(TimeSpan span)
        {
            string sign = span < TimeSpan.Zero ? "-" : "";
            span = span.Duration();
            return $"{sign}{(long)span.TotalHours}:{span.Minutes:00}";
        }

        /// <summary>
        /// Reads "H:mm" with any number of hours ("36:30"), a plain number of hours ("12" or
        /// "1.5"), or a standard time span ("1.12:00:00"). Text that is none of these is refused.
        /// </summary>
        public static bool TryParseSpan(string text, out TimeSpan span)
        {
            span = TimeSpan.Zero;
            if (string.IsNullOrWhiteSpace(text))
                return false;
            text = text.Trim();
            bool negative = text.StartsWith("-");
            string body = negative ? text.Substring(1) : text;
            string[] parts = body.Split(':');
            if (parts.Length == 2
                && long.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out long hours)
                && int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out int minutes)
                && minutes < 60)
            {
                span = TimeSpan.FromHours(hours) + TimeSpan.FromMinutes(minutes);
                if (negative)
                    span = span.Negate();
                return true;
            }
            if (decimal.TryParse(text.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal h))
            {
                span = TimeSpan.FromHours((double)h);
                return true;
            }
            return TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out span);
        }
    }
}
