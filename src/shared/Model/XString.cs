using System.Globalization;

namespace templates
{
    /// <summary>Helpers for text typed or shown on the pages.</summary>
    public static class XString
    {
        /// <summary>
        /// A number as typed: spaces are dropped and a comma counts as the decimal point, so
        /// "1 234,5" gives 1234.5. Blank or unreadable text gives null.
        /// </summary>
        public static decimal? ToDecimal(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            var clean = new string(text.Where(c => !char.IsWhiteSpace(c)).ToArray()).Replace(',', '.');
            return decimal.TryParse(clean, NumberStyles.Number, CultureInfo.InvariantCulture, out var value) ? value : null;
        }

        /// <summary>
        /// The first length characters of text, followed by tail when it was cut; text no longer
        /// than length comes back as it is (null stays null).
        /// </summary>
        public static string Left(string text, int length, string tail)
        {
            if (text == null || text.Length <= length)
                return text;
            return text.Substring(0, length) + tail;
        }
    }
}
