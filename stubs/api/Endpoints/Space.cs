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
            app.MapPost("api/space/setsetting", async (HttpRequest request) =>
            {
                var setting = await Answer.Body<Settings>(request);
                var settings = store.One<ManagerSettings>();
                lock (settings)
                {
                    (settings.Settings ??= new Dictionary<string, Settings>())[setting.ID] = setting;
                    if (setting.ID == "DisplayBaseCurrency")
                    {
                        var id = (CurrencyIds)(setting.IntValue ?? 0);
                        settings.DisplayBaseCurrency = store.List<Currency>().FirstOrDefault(c => c.ID == id) ?? settings.BaseCurrency;
                        settings.DisplayBaseCurrencyPrice = id == settings.BaseCurrency?.ID ? 1
                            : store.List<CurInfo>().FirstOrDefault(c => c.Currency?.ID == id)?.Price ?? 1;
                    }
                }
                return Answer.Ok(setting);
            });
            app.MapGet("api/support/sitesettings", () => Answer.Bare(store.One<SiteSettings>()));
            app.MapPost("api/support/sitesettings", async (HttpRequest request) =>
            {
                var settings = await Answer.Body<SiteSettings>(request);
                store.SetOne(settings);
                return Answer.Ok(settings);
            });
            app.MapGet("api/support/statistic", () => Answer.Bare(Statistic(store.List<Exchange>())));
            app.MapGet("api/notifications", () => Answer.Bare(store.List<Notification>()));
            app.MapGet("api/notifications/forclient/{stamp}", (string stamp) =>
            {
                var since = DateTime.ParseExact(stamp, "ddMMyyyyHHmmss", null);
                return Answer.Bare(store.List<Notification>().Where(n => n.Created > since).ToList());
            });
        }

        /// <summary>
        /// Turnover, profit and count of the exchanges started in each of the 24 hours up to the
        /// newest one.
        /// </summary>
        static ExchangeStatsView Statistic(List<Exchange> exchanges)
        {
            var last = exchanges.Count == 0 ? DateTime.UtcNow : exchanges.Max(e => e.StartStamp);
            var first = new DateTime(last.Year, last.Month, last.Day, last.Hour, 0, 0, DateTimeKind.Utc).AddHours(-23);
            var stats = new ExchangeStatsView { stamps = new List<DateTime>(), costs = new List<int>(), profits = new List<int>(), counts = new List<int>() };
            for (var hour = first; hour <= last; hour = hour.AddHours(1))
            {
                var inHour = exchanges.Where(e => e.StartStamp >= hour && e.StartStamp < hour.AddHours(1)).ToList();
                stats.stamps.Add(hour);
                stats.costs.Add((int)inHour.Sum(e => e.Profit?.ExchangeSource ?? 0));
                stats.profits.Add((int)inHour.Sum(e => e.Profit?.ProfitSum ?? 0));
                stats.counts.Add(inHour.Count);
            }
            stats.maxCost = stats.costs.Max();
            stats.maxCount = stats.counts.Max();
            return stats;
        }
    }
}
