using System.Globalization;

namespace templates
{
    /// <summary>
    /// The clock and date reading of the program. Stamps travel in UTC (see DateTimeConverter),
    /// so Now is UTC too and differences with stamps come out right.
    /// </summary>
    public static class Time
    {
        static readonly string[] formats = { "dd.MM.yyyy HH:mm:ss", "dd.MM.yyyy HH:mm", "dd.MM.yyyy", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd" };

        public static DateTime Now => DateTime.UtcNow;

        /// <summary>
        /// A date typed by the user: in the current culture, else in one of the day-first or ISO
        /// forms ("05.03.2024 14:30", "2024-03-05"). Blank or unreadable text gives null.
        /// </summary>
        public static DateTime? Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            text = text.Trim();
            if (DateTime.TryParseExact(text, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var exact))
                return exact;
            if (DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out var local))
                return local;
            return null;
        }
    }
}
