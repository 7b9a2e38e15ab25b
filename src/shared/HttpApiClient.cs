/*
 * Wraps an HttpClient for a JSON API. Every relative URL is prefixed with the client's base
 * address and gets a random query parameter appended. POST, PUT and PATCH requests carry a JSON
 * body, serialized with one of two option sets. The ...Api methods expect the server to reply with
 * a serialized Result<T> envelope. They turn HTTP failures, empty bodies and exceptions into
 * Result codes rather than throwing, and GetApi unwraps that envelope to a bare value. GetAsync<T>
 * and the raw string and response methods skip the envelope; GetAsync<T> throws on failure
 * instead.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Unicode;
using System.Threading.Tasks;
using templates;

namespace shared
{
    public class HttpApiClient
    {
        public static readonly DateTime LastTimeStatic = new DateTime(7999, 1, 1);
        /// <summary>
        /// Default options for Serialize and Deserialize. ReferenceHandler.Preserve writes and
        /// reads $id/$ref metadata, so shared and cyclic references survive a round trip.
        /// </summary>
        public readonly JsonSerializerOptions Options;
        /// <summary>
        /// Same settings as Options except IgnoreCycles, which writes a repeated cycle reference as
        /// null instead of emitting reference metadata.
        /// </summary>
        public readonly JsonSerializerOptions OptionsClient;
        public HttpClient Http;
        Random random;
        public string BaseUrl;
        protected readonly HttpMethod[] bodyMethods = { HttpMethod.Post, HttpMethod.Put, HttpMethod.Patch };

        public HttpApiClient(HttpClient client)
        {
            // The HttpClient must have a BaseAddress here, since every URL built by target is
            // prefixed with it.
            BaseUrl = client.BaseAddress.AbsoluteUri;

            Options = new JsonSerializerOptions
            {
                ReferenceHandler = ReferenceHandler.Preserve,
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
                PropertyNameCaseInsensitive = true,
                Encoder = JavaScriptEncoder.Create(UnicodeRanges.BasicLatin, UnicodeRanges.Cyrillic)
            };
            Options.Converters.Add(new DateTimeConverter());
            OptionsClient = new JsonSerializerOptions
            {
                ReferenceHandler = ReferenceHandler.IgnoreCycles,
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
                PropertyNameCaseInsensitive = true,
                Encoder = JavaScriptEncoder.Create(UnicodeRanges.BasicLatin, UnicodeRanges.Cyrillic)
            };
            OptionsClient.Converters.Add(new DateTimeConverter());

            Http = client;
            random = new Random();
        }
        public string Serialize(object data, JsonSerializerOptions opt = null)
        {
            if (opt == null)
                opt = Options;
            return JsonSerializer.Serialize(data, opt);
        }
        public T Deserialize<T>(string json, JsonSerializerOptions opt = null)
        {
            if (opt == null)
                opt = Options;
            return JsonSerializer.Deserialize<T>(json, opt);
        }
        /// <summary>
        /// Appends "rand=" with a random integer, using "?" or "&amp;" depending on whether the URL
        /// already has a query. For example, "api/x" becomes BaseUrl + "api/x?rand=123", and
        /// "api/x?a=1" gets "&amp;rand=...".
        /// </summary>
        protected string target(string url)
        {
            return BaseUrl + url + (url.IndexOf("?") == -1 ? "?" : "&") + "rand=" + random.Next();
        }
        protected async Task<Result<HttpResponseMessage>> sendRequest(HttpMethod httpMethod, string url, object data = null, JsonSerializerOptions options = null)
        {
            HttpResponseMessage message = null;
            HttpRequestMessage request = new HttpRequestMessage
            {
                Method = httpMethod,
                RequestUri = new Uri(target(url))
            };
            // Only POST, PUT and PATCH get a body; for other methods data and options are ignored.
            if (bodyMethods.Contains(httpMethod))
            {
                var serialized = Serialize(data, options);
                request.Content = new StringContent(serialized, Encoding.UTF8, "application/json");
            }
            try
            {
                // Only an exception from SendAsync becomes a failed Result; a non-success HTTP
                // status is still returned as a normal value for the caller to check.
                message = await Http.SendAsync(request);
            }
            catch (Exception ex)
            {
                return new Result<HttpResponseMessage>(ex);
            }

            return new Result<HttpResponseMessage>(message);
        }

        public async Task<Result<T>> PostAsyncApi<T>(string url, object message, JsonSerializerOptions options = null)
        {
            try
            {
                var responseRes = await sendRequest(HttpMethod.Post, url, message, options);
                // A transport failure is passed on through the Result<T> constructor that takes
                // another Result, before any status is inspected.
                if (responseRes.Fail)
                    return new Result<T>(responseRes);
                HttpResponseMessage response = responseRes.Value;

                // Code -1001 marks a non-success HTTP status, with the reason phrase as the
                // description.
                if (!response.IsSuccessStatusCode)
                {
                    return new Result<T>
                    {
                        Code = -1001,
                        Description = response.ReasonPhrase
                    };
                }

                var json = await response.Content.ReadAsStringAsync();
                // Code -5500 marks a success status whose body is empty or whitespace.
                if (string.IsNullOrWhiteSpace(json))
                {
                    return new Result<T>
                    {
                        Code = -5500,
                        Description = "Empty response"
                    };
                }

                // The body is parsed as the whole Result<T> envelope, so the server's own Code and
                // Description reach the caller; with null options the Preserve set is used.
                return Deserialize<Result<T>>(json, options);
            }
            catch (Exception ex)
            {
                // Deserialization errors and other exceptions become ErrorCodes.Application with
                // the exception message.
                return new Result<T>
                {
                    Code = ErrorCodes.Application,
                    Description = ex.Message
                };
            }
        }
        public async Task<Result<T>> GetAsyncApi<T>(string url, JsonSerializerOptions options = null)
        {
            try
            {
                var responseRes = await sendRequest(HttpMethod.Get, url, null, options);
                if (responseRes.Fail)
                    return new Result<T>(responseRes);
                HttpResponseMessage response = responseRes.Value;

                //controller NotFound answer
                if (!response.IsSuccessStatusCode)
                {
                    return new Result<T>
                    {
                        Code = -1001,
                        Description = response.ReasonPhrase
                    };
                }

                var json = await response.Content.ReadAsStringAsync();
                if (string.IsNullOrWhiteSpace(json))
                {
                    return new Result<T>()
                    {
                        Code = -5500,
                        Description = "Empty response"
                    };
                }

                return Deserialize<Result<T>>(json, options);
            }
            catch (Exception ex)
            {
                // Unlike PostAsyncApi, an exception here is wrapped through the Result<T>
                // exception constructor.
                return new Result<T>(ex);
            }
        }
        /// <summary>
        /// Reduces the envelope to its Value when Code is 0. Any other code or exception is written
        /// to the console and default is returned, so null or zero cannot be told apart from a
        /// failure.
        /// </summary>
        public async Task<T> GetApi<T>(string url)
        {
            try
            {
                var res = await GetAsyncApi<T>(url);
                if (res.Code == 0)
                    return res.Value;
                Console.WriteLine(url + " " + res.Description);
            }
            catch (Exception ex)
            {
                Console.WriteLine(url + " " + ex.Message);
            }

            return default;
        }


        /// <summary>
        /// A throwing variant that deserializes the body straight into T, with no Result envelope.
        /// A transport failure or non-success status throws, and an empty body returns null.
        /// </summary>
        public async Task<T> GetAsync<T>(string url, JsonSerializerOptions options = null) where T : class
        {
            var responseRes = await sendRequest(HttpMethod.Get, url, null, options);
            if (responseRes.Fail)
                throw new Exception(responseRes.ToString());
            HttpResponseMessage response = responseRes.Value;

            if (!response.IsSuccessStatusCode)
            {
                throw new Exception(response.StatusCode.ToString() + " " + response.ReasonPhrase);
            }

            var json = await response.Content.ReadAsStringAsync();
            if (string.IsNullOrWhiteSpace(json))
            {
                return default;
            }

            return Deserialize<T>(json, options);
        }
        /// <summary>
        /// With formatUrl false the URL is passed to HttpClient as given, with no base prefix and
        /// no random parameter; a relative URL is then resolved against the client's BaseAddress.
        /// </summary>
        public async Task<string> GetStringAsync(string url, bool formatUrl = true)
        {
            return await Http.GetStringAsync(formatUrl ? target(url) : url);
        }
        public async Task<HttpResponseMessage> GetAsync(string url, bool formatUrl = true)
        {
            return await Http.GetAsync(formatUrl ? target(url) : url);
        }
        /// <summary>
        /// Sends the string body with the given content type and returns the raw response text in
        /// Value without parsing it. It uses the same -1001, -5500 and ErrorCodes.Application codes
        /// as PostAsyncApi.
        /// </summary>
        public async Task<Result<string>> PostAsyncString(string url, string data, string contentType = "application/json")
        {
            try
            {
                var content = new StringContent(data, Encoding.UTF8, contentType);
                HttpResponseMessage response = await Http.PostAsync(target(url), content);

                if (!response.IsSuccessStatusCode)
                {
                    return new Result<string>()
                    {
                        Code = -1001,
                        Description = response.ReasonPhrase
                    };
                }

                var json = await response.Content.ReadAsStringAsync();
                if (string.IsNullOrWhiteSpace(json))
                {
                    return new Result<string>()
                    {
                        Code = -5500,
                        Description = "Empty response"
                    };
                }

                return new Result<string>
                {
                    Value = json
                };
            }
            catch (Exception ex)
            {
                return new Result<string>()
                {
                    Code = ErrorCodes.Application,
                    Description = ex.Message
                };
            }
        }
    }
}
