/*
 * Renders the start page and the shared table component against the in-process API and checks what
 * they show and send. The page's periodic refreshes are called by hand through InvokeAsync, so
 * they run on the renderer's thread. Changes meant for the server are checked in the API's store,
 * with a wait because the save completes later. Other tests call the repository and local storage
 * directly to check sign-in and history queries. The remaining tests drive TableTemplate through
 * header cells built in code.
 */
using Bunit;
using manager.client.Shared;
using Microsoft.AspNetCore.Components;
using shared;
using shared.PFST;

namespace manager.tests
{
    public class StartTests : PageTest
    {
        [Fact]
        public async Task SummaryShowsStatisticsAndSiteSettings()
        {
            // The test does not wait for the timers' ticks; it makes the same calls itself below.
            var page = Render<manager.client.Pages.Index>();
            // What the page's refresh timer calls on each tick.
            await page.InvokeAsync(() => page.FindComponent<SiteSettingsEdit>().Instance.GetSettings());
            await page.InvokeAsync(() => page.FindComponent<ExchangesChart>().Instance.Refresh());

            Assert.Contains("Оценка резервов", page.Markup);
            Assert.Contains("310", page.Markup);
            Assert.Contains("Количество обменов / час", page.Markup);
        }

        [Fact]
        public async Task SiteSettingSwitchReachesTheApi()
        {
            var page = Render<manager.client.Pages.Index>();
            var settings = page.FindComponent<SiteSettingsEdit>();
            await page.InvokeAsync(() => settings.Instance.GetSettings());

            // The third checkbox of the settings editor is the one tied to ActiveProcess, as the
            // wait below shows. Changing it sends the settings to the API.
            settings.FindAll("input[type=checkbox]")[2].Change(true);

            // WaitForAssertion retries because the store changes only once the save request has
            // completed.
            page.WaitForAssertion(() => Assert.True(Store.One<SiteSettings>().ActiveProcess));
        }

        [Fact]
        public async Task SignInStateIsReadThroughLocalStorage()
        {
            // Before any login, the stored user reads as not logged in.
            await Storage.ReadUser();
            Assert.False(Storage.User.Logged);

            // A wrong password fails, and the user read afterwards is still not logged in.
            var wrong = await Repository.Login("manager@example.com", "wrong");
            await Storage.ReadUser(true);
            Assert.False(wrong.Success);
            Assert.False(Storage.User.Logged);

            // After each login or logout, the user is read again with ReadUser(true) before User
            // and Settings are checked.
            Assert.True((await Repository.Login("manager@example.com", "manager")).Success);
            await Storage.ReadUser(true);
            Assert.True(Storage.User.Logged);
            Assert.Equal("Manager", Storage.User.Name);
            Assert.Contains("Administrators", Storage.Settings.Roles);

            Assert.True(await Repository.Logout());
            await Storage.ReadUser(true);
            Assert.False(Storage.User.Logged);
        }

        /// <summary>A header of ColumnTemplate cells over transfers, each column filtering and ordering.</summary>
        static RenderFragment head(params string[] names) => b =>
        {
            // Each name becomes one ColumnTemplate with filtering and ordering on. The sequence
            // numbers repeat on every pass of the loop, which Blazor's diffing allows for code
            // inside a loop body.
            foreach (var name in names)
            {
                b.OpenComponent<ColumnTemplate>(0);
                b.AddAttribute(1, "Name", name);
                b.AddAttribute(2, "Filtering", true);
                b.AddAttribute(3, "Ordering", true);
                b.CloseComponent();
            }
        };

        [Fact]
        public async Task TableWithoutSettingsHandlerTakesFilterAndOrder()
        {
            // No SettingsChanged handler is passed, so the table must keep the filter and the
            // order in its own Settings.
            var table = Render<TableTemplate<Transfer>>(p => p.Add(t => t.SimpleHead, head("OperationID")));

            // Typing in the column's input stores the text as the first selected value of that
            // column's filter.
            table.Find("input").Change("op-1");
            Assert.Equal("op-1", table.Instance.Settings.Columns["OperationID"].Filter.Selected[0]);
            // FilterChanged is called directly on the renderer's thread, and must complete without
            // a handler set.
            await table.InvokeAsync(() => table.Instance.FilterChanged(null));

            // A click on the header text orders the column ascending.
            table.Find("th p").Click();
            Assert.Equal(OrderDirection.ASC, table.Instance.Settings.Columns["OperationID"].Direction);
        }

        [Fact]
        public void TableTakesMultiOrderAndParameters()
        {
            var parameters = new Dictionary<string, string> { { "view", "short" } };
            var table = Render<TableTemplate<Transfer>>(p => p
                .Add(t => t.SimpleHead, head("OperationID", "Stamp"))
                .Add(t => t.SettingsChanged, () => Task.CompletedTask)
                .Add(t => t.MultiOrderEnabled, true)
                .Add(t => t.Parameters, parameters));
            // The dictionary passed in is kept by reference in Settings.Parameters, not copied.
            Assert.Same(parameters, table.Instance.Settings.Parameters);

            // With multi-column ordering the first column keeps its order when the second is ordered.
            table.FindAll("th p")[0].Click();
            table.FindAll("th p")[1].Click();
            Assert.Equal(OrderDirection.ASC, table.Instance.Settings.Columns["OperationID"].Direction);
            Assert.Equal(OrderDirection.ASC, table.Instance.Settings.Columns["Stamp"].Direction);
        }

        [Fact]
        public async Task NextFrameStopsAtTheLastPage()
        {
            var table = Render<TableTemplate<Transfer>>(p => p
                .Add(t => t.SimpleHead, head("OperationID"))
                .Add(t => t.SettingsChanged, () => Task.CompletedTask)
                .Add(t => t.Paged, true)
                .Add(t => t.PageFrameSize, 10));
            // A table of 25 pages with no rows is set by hand, so the pager draws its links
            // without loading anything from the API.
            await table.InvokeAsync(() => table.Instance.Table = new PFSTTable<Transfer> { Rows = new(), Pages = 25, Total = 250 });

            // Clicked three times before the reload answers, so the frame's links (1..10) stay.
            for (var i = 0; i < 3; i++)
                table.FindAll(".pagination a").Single(a => a.TextContent == "Следующие").Click();
            // Three jumps of a ten-page frame would pass page 25. The number stops at 24, which is
            // the last page when counting from zero.
            Assert.Equal(24, table.Instance.Settings.PageNumber);
        }

        [Fact]
        public async Task HistoryIsAskedWithLocalTimeBounds()
        {
            // A local time's round-trip text carries its offset ("+00:00"), which must reach the API as written.
            var end = new DateTime(2026, 12, 13, 10, 0, 0, DateTimeKind.Local);
            // All three history calls take local-time bounds. Each must succeed, and a failure's
            // description becomes the assertion message.
            var history = await Repository.CurrencyHistory(CurrencyIds.EUR, end.AddHours(-6), end, 6);
            Assert.True(history.Success, history.Description);
            var prices = await Repository.CurrencyPriceHistory(CurrencyIds.EUR, end);
            Assert.True(prices.Success, prices.Description);
            var reserves = await Repository.BestReserveHistory(end.AddHours(-6), end, 6);
            Assert.True(reserves.Success, reserves.Description);
        }
    }
}
