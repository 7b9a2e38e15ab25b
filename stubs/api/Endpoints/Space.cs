// Stand-in for the API server: the signed-in user, settings, site settings, statistics and notifications.
using shared;

namespace api
{
    public static class SpaceEndpoints
    {
        public static void MapSpace(this WebApplication app, Store store, Account account)
        {
            app.MapGet("api/space/logged", (HttpRequest request) => Answer.Bare(account.User(request)));
            app.MapPost("api/space/login", async (HttpContext context) =>
            {
                var form = await Answer.Body<Dictionary<string, string>>(context.Request);
                if (!account.Check(form.GetValueOrDefault("login"), form.GetValueOrDefault("password")))
                    return Answer.Fail<string>(401, "Неверный логин или пароль");
                account.SignIn(context.Response);
                return Answer.Ok($"{Account.Cookie}={Guid.NewGuid():N}");
            });
            app.MapGet("api/space/logout", (HttpResponse response) =>
            {
                account.SignOut(response);
                return Results.Text("true");
            });
            app.MapGet("api/space/getsettings", () => Answer.Ok(store.One<ManagerSettings>()));
            app.MapPost("api/space/setsetting", async (HttpRequest request) => Answer.Ok(await Answer.Body<Settings>(request)));
            app.MapGet("api/support/sitesettings", () => Answer.Bare(store.One<SiteSettings>()));
            app.MapPost("api/support/sitesettings", async (HttpRequest request) =>
            {
                var settings = await Answer.Body<SiteSettings>(request);
                store.SetOne(settings);
                return Answer.Ok(settings);
            });
            app.MapGet("api/support/statistic", () => Answer.Bare(store.One<ExchangeStatsView>()));
            app.MapGet("api/notifications", () => Answer.Bare(store.List<Notification>()));
            app.MapGet("api/notifications/forclient/{stamp}", (string stamp) =>
            {
                var since = DateTime.ParseExact(stamp, "ddMMyyyyHHmmss", null);
                return Answer.Bare(store.List<Notification>().Where(n => n.Created > since).ToList());
            });
        }
    }
}
