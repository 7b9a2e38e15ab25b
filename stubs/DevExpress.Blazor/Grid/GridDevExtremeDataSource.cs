// Stand-in for DevExpress Blazor (a commercial component library not served here): a grid data
// source that loads its rows from a URL.
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using DevExpress.Blazor.Internal;

namespace DevExpress.Blazor
{
    /// <summary>
    /// Rows for a DxGrid, loaded from a server. Give the grid an instance as its Data: the grid
    /// loads the rows when it gets the source and again on Reload and after an edit.
    ///
    /// The source sends a GET to the URL it was made with, through the HttpClient it was made
    /// with (so the client's handlers, such as cookies, apply), and expects this JSON answer:
    /// <code>
    /// { "data": [ { ...row... }, ... ], "totalCount": 2 }
    /// </code>
    /// "data" holds every row (the stand-in's grid pages, sorts and filters them itself);
    /// "totalCount" is the number of rows. Property names match in any letter case; rows are read
    /// as T with the web defaults of System.Text.Json (enums as numbers or names, dates in ISO
    /// 8601). An answer with an error status throws HttpRequestException, which the grid shows.
    /// </summary>
    public class GridDevExtremeDataSource<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)] T> : IGridRemoteDataSource
    {
        private static readonly JsonSerializerOptions jsonOptions = createOptions();

        private readonly HttpClient httpClient;
        private readonly Uri url;

        public GridDevExtremeDataSource(HttpClient httpClient, Uri url)
        {
            this.httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            this.url = url ?? throw new ArgumentNullException(nameof(url));
        }

        Type IGridRemoteDataSource.ItemType => typeof(T);

        async Task<IList> IGridRemoteDataSource.LoadAsync(CancellationToken cancellationToken)
        {
            using var response = await httpClient.GetAsync(url, cancellationToken);
            response.EnsureSuccessStatusCode();
            var answer = await response.Content.ReadFromJsonAsync<LoadAnswer>(jsonOptions, cancellationToken);
            return answer?.Data ?? new List<T>();
        }

        private static JsonSerializerOptions createOptions()
        {
            var options = new JsonSerializerOptions(JsonSerializerDefaults.Web);
            options.Converters.Add(new JsonStringEnumConverter());
            return options;
        }

        /// <summary>The JSON answer the URL gives.</summary>
        private class LoadAnswer
        {
            public List<T> Data { get; set; }
            public int TotalCount { get; set; }
        }
    }
}
