/*
 * Checks that HttpApiClient's JSON converter writes DateTime values as UTC with milliseconds and a
 * Z suffix, and that it reads them back, or reads zoneless stamps, as UTC.
 */
using shared;

namespace manager.tests
{
    public class DateTimeConverterTests
    {
        /// <summary>
        /// The client is only used for serialization here; the base address is needed to construct
        /// it but no request is sent.
        /// </summary>
        readonly HttpApiClient api = new HttpApiClient(new HttpClient { BaseAddress = new Uri("http://api.manager.localhost/") });

        [Fact]
        public void StampsTravelAsUtcAndKeepTheirInstant()
        {
            var local = new DateTime(2024, 3, 5, 14, 30, 15, 250, DateTimeKind.Local);
            var json = api.Serialize(new Transfer { Stamp = local });
            // The stamp is expected converted to UTC before writing, not written in local time.
            Assert.Contains(local.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fff") + "Z", json);

            var back = api.Deserialize<Transfer>(json).Stamp;
            // DateTime equality ignores Kind, so Kind is checked on its own.
            Assert.Equal(DateTimeKind.Utc, back.Kind);
            Assert.Equal(local.ToUniversalTime(), back);
        }

        [Fact]
        public void StampsWithoutZoneAreTakenAsUtc()
        {
            // Reading through OptionsClient, a stamp without zone must come back as UTC.
            var back = api.Deserialize<Transfer>("{\"Stamp\":\"2024-03-05T14:30:00\"}", api.OptionsClient).Stamp;
            Assert.Equal(new DateTime(2024, 3, 5, 14, 30, 0, DateTimeKind.Utc), back);
            Assert.Equal(DateTimeKind.Utc, back.Kind);
        }
    }
}
