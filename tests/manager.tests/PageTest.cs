using System.Net;
using api;
using Bunit;
using DevExpress.Blazor.Configuration;
using manager;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using shared;

// Pages refresh on their own timers; tests run one at a time so those timers are not starved.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace manager.tests
{
    /// <summary>
    /// Renders the program's components with its own services, as Program.cs joins them, over an
    /// HttpClient into the API stand-in hosted in-process (a fresh store for each test).
    /// </summary>
    public abstract class PageTest : BunitContext
    {
        protected readonly WebApplication Api;

        protected PageTest()
        {
            Api = ApiServer.Create(Array.Empty<string>(), builder => builder.WebHost.UseTestServer());
            Api.StartAsync().GetAwaiter().GetResult();
            var http = new HttpClient(new CookieJar { InnerHandler = Api.GetTestServer().CreateHandler() })
            {
                BaseAddress = new Uri("http://api.manager.localhost/")
            };
            Services.AddSingleton(http);
            Services.AddScoped<HttpApiClient>();
            Services.AddScoped<IManagerRepository, ManagerRepository>();
            Services.AddScoped<UserRepository>();
            Services.AddScoped<LocalStorage>();
            Services.AddScoped<NotificationService>();
            Services.AddScoped<BrowserService>();
            Services.AddDevExpressBlazor(options => { });
            JSInterop.Mode = JSRuntimeMode.Loose;
        }

        /// <summary>
        /// In the browser a page's refresh timer runs on the renderer's one thread. The page is
        /// rendered here from a task on the renderer's dispatcher, so the timers it starts run on
        /// the dispatcher too and their redraws are drawn, as they are there.
        /// </summary>
        public new IRenderedComponent<T> Render<T>(Action<ComponentParameterCollectionBuilder<T>> parameterBuilder = null) where T : Microsoft.AspNetCore.Components.IComponent
        {
            var dispatcher = Renderer.Dispatcher.InvokeAsync(TaskScheduler.FromCurrentSynchronizationContext).GetAwaiter().GetResult();
            return Task.Factory.StartNew(() => base.Render(parameterBuilder), CancellationToken.None, TaskCreationOptions.None, dispatcher).GetAwaiter().GetResult();
        }

        protected IManagerRepository Repository => Services.GetRequiredService<IManagerRepository>();
        protected LocalStorage Storage => Services.GetRequiredService<LocalStorage>();
        /// <summary>What the stand-in holds now, to check that a page's change reached it.</summary>
        protected Store Store => Api.Services.GetRequiredService<Store>();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Api.DisposeAsync().AsTask().GetAwaiter().GetResult();
            base.Dispose(disposing);
        }

        /// <summary>Keeps the stand-in's cookies between requests, as the browser does.</summary>
        class CookieJar : DelegatingHandler
        {
            readonly CookieContainer cookies = new CookieContainer();

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var header = cookies.GetCookieHeader(request.RequestUri);
                if (header.Length > 0)
                    request.Headers.Add("Cookie", header);
                var response = await base.SendAsync(request, cancellationToken);
                if (response.Headers.TryGetValues("Set-Cookie", out var values))
                    foreach (var value in values)
                        cookies.SetCookies(request.RequestUri, value);
                return response;
            }
        }
    }
}
