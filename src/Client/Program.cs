/*
 * Starts the Blazor WebAssembly client and works out the API address from the page's own host. It
 * registers a named HttpClient whose requests pass through CookieHandler, so browser cookies go
 * along with every API call. It also adds the repositories, storage, notification and browser
 * services and the DevExpress components. XDateTime formats UTC-stored times in the browser's
 * local zone.
 */
using DevExpress.Blazor.Configuration;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.AspNetCore.Components.WebAssembly.Http;
using shared;


namespace manager.client
{
    public class CookieHandler : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Including credentials makes the browser send and accept cookies on requests to the
            // separate API host, which a plain fetch would leave out.
            request.SetBrowserRequestCredentials(BrowserRequestCredentials.Include);
            return await base.SendAsync(request, cancellationToken);
        }
    }
    public static class XDateTime
    {
        /// <summary>
        /// Converts to local time first, then uses the given format, or "HH:mm:ss dd-MM-yy" when
        /// format is null.
        /// </summary>
        public static string View(this DateTime time,string format= null) {
            if(format != null) {
                return time.ToLocalTime().ToString(format);
            }
            return time.ToLocalTime().ToString("HH:mm:ss dd-MM-yy");
        }
    }
    public class Program
    {
        public static readonly string Abbreviation = "MV";
        public static async Task Main(string[] args)
        {
            var builder = WebAssemblyHostBuilder.CreateDefault(args);
            builder.RootComponents.Add<App>("#app");
            string apiurl = "";
            var baseuri = new Uri(builder.HostEnvironment.BaseAddress);
            var scheme = baseuri.Scheme;
            // The host is split into labels to build the API host name from the page host.
            var hostparts = baseuri.Host.Split('.');
            if (hostparts.Length <= 2)
            {
                apiurl = $"{scheme}://api.{baseuri.Host}/";
            }
            else if (hostparts.Length > 2)
            {
                hostparts[0] = "api";
                apiurl = $"{scheme}://" + string.Join('.', hostparts) + "/";
            }
            // AddHttpMessageHandler needs the handler type to be registered in the container, so
            // it is registered here first.
            builder.Services.AddTransient<CookieHandler>();
            // Components that inject HttpClient get the named "API" client, with the computed base
            // address and the cookie handler in its pipeline.
            builder.Services.AddScoped(sp => sp.GetRequiredService<IHttpClientFactory>().CreateClient("API"))
                .AddHttpClient("API", client => client.BaseAddress = new Uri(apiurl))
                .AddHttpMessageHandler<CookieHandler>();
            builder.Services.AddScoped<HttpApiClient>();
            builder.Services.AddScoped<IManagerRepository,ManagerRepository>();
            builder.Services.AddScoped<UserRepository>();
            builder.Services.AddScoped<LocalStorage>();
            builder.Services.AddScoped<NotificationService>();
            builder.Services.AddScoped<BrowserService>();
            builder.Services.AddDevExpressBlazor(options =>
            {
                options.BootstrapVersion = DevExpress.Blazor.BootstrapVersion.v5;
                options.SizeMode = DevExpress.Blazor.SizeMode.Medium;
            });
            await builder.Build().RunAsync();
        }
    }
}
