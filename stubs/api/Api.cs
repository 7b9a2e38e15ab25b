// Stand-in for the API server: the answer shapes the client's HttpApiClient reads.
using System.Text;
using shared;
using templates;

namespace api
{
    /// <summary>JSON as the client writes and reads it, with HttpApiClient's own options.</summary>
    public static class Json
    {
        static readonly HttpApiClient client = new HttpApiClient(new HttpClient { BaseAddress = new Uri("http://localhost/") });

        public static T Read<T>(string json) => client.Deserialize<T>(json);
        public static string Write(object value) => client.Serialize(value, client.OptionsClient);
        /// <summary>With the client's default options, which keep shared references ($id / $ref).</summary>
        public static string WriteKeepingReferences(object value) => client.Serialize(value);
    }

    public static class Answer
    {
        /// <summary>The Result envelope of PostAsyncApi / GetAsyncApi / GetApi.</summary>
        public static IResult Ok<T>(T value) => Bare(new Result<T> { Value = value });

        public static IResult Fail<T>(int code, string description) => Bare(new Result<T> { Code = code, Description = description });

        /// <summary>The record, or an error Result when it is absent.</summary>
        public static IResult Found<T>(T value) => value == null ? Fail<T>(404, "Not found") : Ok(value);

        /// <summary>The load answer of a GridDevExtremeDataSource URL: all rows and their count.</summary>
        public static IResult Grid<T>(IEnumerable<T> rows)
        {
            var list = rows.ToList();
            return Bare(new { data = list, totalCount = list.Count });
        }

        /// <summary>Bare JSON, for GetAsync.</summary>
        public static IResult Bare(object value) => Results.Text(Json.Write(value), "application/json", Encoding.UTF8);

        public static async Task<T> Body<T>(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body, Encoding.UTF8);
            return Json.Read<T>(await reader.ReadToEndAsync());
        }
    }
}
