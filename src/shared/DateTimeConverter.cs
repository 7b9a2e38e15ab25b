/*
 * Converts DateTime to and from JSON strings, treating values with no zone as UTC and always
 * writing UTC.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace shared
{
    /// <summary>
    /// Reads and writes DateTime as ISO 8601 in UTC, so stamps keep their instant between the API and the browser.
    /// </summary>
    public class DateTimeConverter : JsonConverter<DateTime>
    {
        public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var text = reader.GetString();
            if (string.IsNullOrEmpty(text))
                return DateTime.MinValue;
            // RoundtripKind keeps the zone the text carries: Z gives UTC, and an offset gives
            // local time shifted to UTC (10:00+03:00 becomes 07:00). Text with no designator gives
            // Unspecified, which is relabeled as UTC with the clock unchanged.
            var stamp = DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            return stamp.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(stamp, DateTimeKind.Utc) : stamp.ToUniversalTime();
        }

        public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
        {
            // Only Local values are shifted; the format keeps milliseconds, so any finer ticks are
            // lost.
            var utc = value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : DateTime.SpecifyKind(value, DateTimeKind.Utc);
            writer.WriteStringValue(utc.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture));
        }
    }
}
