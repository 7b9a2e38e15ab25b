// Stand-in for the service's HTTP API server (the real one runs transfers on payment systems and is
// not rebuilt): an ASP.NET Core minimal API answering the endpoints the client calls from records
// held in memory, loaded at start from data/*.json.
using api;

var app = ApiServer.Create(args);
app.Run();

namespace api
{
    public static class ApiServer
    {
        public static WebApplication Create(string[] args, Action<WebApplicationBuilder> configure = null)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Services.AddCors();
            builder.Services.AddSingleton(Store.Load(Path.Combine(AppContext.BaseDirectory, "data")));
            configure?.Invoke(builder);
            var app = builder.Build();
            app.UseCors(policy => policy.SetIsOriginAllowed(origin => true).AllowCredentials().AllowAnyHeader().AllowAnyMethod());

            var store = app.Services.GetRequiredService<Store>();
            var account = new Account(app.Configuration.GetSection("Manager"));
            app.MapAccount(account);
            app.MapSpace(store, account);
            app.MapCommon(store);
            app.MapExchanges(store, account);
            app.MapTransfers(store, account);
            app.MapCurrencies(store, account);
            app.MapAccounts(store, account);
            app.MapClients(store, account);
            app.MapFinance(store, account);
            app.MapOperations(store, account);
            return app;
        }
    }
}
