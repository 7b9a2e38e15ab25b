/*
 * These tests render the manager client's pages and views with bUnit on top of PageTest, which
 * supplies Render, Services, Storage, Repository and a Store of seeded records. Each test drives
 * the UI through the static Act helper, which repeats one lookup-and-event until it goes through.
 * It then waits with WaitForAssertion, up to the shared five-second limit, for the markup, the
 * NavigationManager URI or the stored records to change. Some tests first call
 * Storage.UpdateSettings, or run the table's SettingsChanged or refresh themselves, before looking
 * for rows. The last test skips the UI and checks results and status codes from the repositories
 * directly.
 */
using Bunit;
using Bunit.Rendering;
using manager.client.Pages;
using manager.client.Shared;
using manager.client.Templates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using shared;
using templates;

namespace manager.tests
{
    /// <summary>Clients, users and roles, black list, reviews.</summary>
    public class ClientsTests : PageTest
    {
        /// <summary>
        /// Upper bound for every WaitForAssertion here: bUnit re-checks the assertion after each
        /// render until it passes or this time runs out, and then the test fails.
        /// </summary>
        static readonly TimeSpan wait = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Finds and uses an element and waits for its handler, again while the element is not
        /// there yet or the page's refresh timer re-rendered it in between.
        /// </summary>
        static async Task Act(Func<Task> action)
        {
            // The loop has no exit condition of its own. It ends either when the action completes
            // or when the exception filter stops matching and the exception escapes.
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    // The action both finds the element and fires its event, so each retry looks
                    // up a fresh element from the latest render instead of reusing one the timer
                    // has replaced.
                    await action();
                    return;
                }
                catch (Exception e) when (attempt < 100 && e is UnknownEventHandlerIdException or ElementNotFoundException
                    or InvalidOperationException or ArgumentOutOfRangeException)
                {
                    // The filter fails from attempt 100 on, so there are at most 99 pauses of 50
                    // ms, about 4.95 s, close to the five-second wait. Exception types not named
                    // in the filter are never retried.
                    await Task.Delay(50);
                }
            }
        }

        [Fact]
        public async Task ClientsGridListsClientsAndOpensOne()
        {
            // Settings are updated in storage before the page is rendered, so the grid is built
            // after that update has finished.
            await Storage.UpdateSettings();
            var page = Render<ClientsPage>();

            // The first check waits because rows arrive after the first render. The next two read
            // the same markup directly, since the same load fills them.
            page.WaitForAssertion(() => Assert.Contains("Иван Петров", page.Markup), wait);
            Assert.Contains("ivan.petrov@example.com", page.Markup);
            Assert.Contains("Блог Сидорова", page.Markup);
            // Administrators also get the users tab.
            page.WaitForAssertion(() => Assert.Contains("olga.operator", page.Markup), wait);

            // Clicking a row must navigate to that client's page. The test checks this through the
            // NavigationManager URI, expecting client 501 for this row.
            await Act(() => page.FindAll("tr").First(r => r.TextContent.Contains("Анна Смирнова")).ClickAsync(new MouseEventArgs()));
            page.WaitForAssertion(() => Assert.EndsWith("client/501", Services.GetRequiredService<NavigationManager>().Uri), wait);
        }

        [Fact]
        public async Task UserRolesViewSavesAUserAndCreatesARole()
        {
            var view = Render<UserRolesView>();
            view.WaitForAssertion(() => Assert.Contains("anna.s", view.Markup), wait);

            // Selecting a user row fills the editor. The wait below passes once an input holds
            // that user's e-mail.
            await Act(() => view.FindAll("tr").First(r => r.TextContent.Contains("anna.s")).ClickAsync(new MouseEventArgs()));
            view.WaitForAssertion(() => Assert.Contains(view.FindAll("input"), i => i.GetAttribute("value") == "anna@example.com"), wait);
            // The box next to the e-mail: confirmed.
            await Act(() => view.FindAll("input[type=checkbox]")[0].ChangeAsync(new ChangeEventArgs { Value = true }));
            // The check after saving reads user u501 from the store, which shows the selected row
            // and the saved record are the same user.
            await Act(() => view.FindAll("button").First(b => b.TextContent == "Сохранить").ClickAsync(new MouseEventArgs()));
            view.WaitForAssertion(() => Assert.True(Store.List<User>().Single(u => u.Id == "u501").EmailConfirmed), wait);

            // Switches the view to its roles part; a seeded role name appearing shows the role
            // list has loaded.
            await Act(() => view.FindAll("button").First(b => b.TextContent == "Роли").ClickAsync(new MouseEventArgs()));
            view.WaitForAssertion(() => Assert.Contains("Partners", view.Markup), wait);
            await Act(() => view.FindAll("button").First(b => b.TextContent == "Создать").ClickAsync(new MouseEventArgs()));
            // After Create, the new role's name is typed into the first input inside the card.
            await Act(() => view.Find(".card input").ChangeAsync(new ChangeEventArgs { Value = "Auditors" }));
            await Act(() => view.FindAll("button").First(b => b.TextContent == "Сохранить").ClickAsync(new MouseEventArgs()));
            // The test sets only the name, so the upper-case NormalizedName must come from the
            // save path.
            view.WaitForAssertion(() => Assert.Contains(Store.List<Role>(), r => r.Name == "Auditors" && r.NormalizedName == "AUDITORS"), wait);
        }

        [Fact]
        public async Task ClientPageShowsTheCardAndItsTabs()
        {
            await Storage.UpdateSettings();
            // The route id is passed as a string, as the router would pass it.
            var page = Render<ClientPage>(p => p.Add(x => x.id, "500"));

            // The header text joins the card label, the client id and the client name.
            page.WaitForAssertion(() => Assert.Contains("Информация о клиенте 500 Иван Петров", page.Markup), wait);
            Assert.Contains("ivan.petrov", page.Markup);
            Assert.Contains("@ivan_petrov", page.Markup);
            Assert.Contains("Блог Сидорова", page.Markup);
            Assert.Contains("Сергей Сидоров", page.Markup);

            // Each tab check pairs a value of client 500 with a DoesNotContain for data of another
            // client, so the tab shows only this client's records and not all of them.
            await Act(() => page.FindAll("a.nav-link").First(a => a.TextContent == "Счета").ClickAsync(new MouseEventArgs()));
            page.WaitForAssertion(() => Assert.Contains("4276 **** **** 1234", page.Markup), wait);
            Assert.DoesNotContain("5100 **** **** 9876", page.Markup);

            // Balance history: an entry of this client must appear and one that is not this
            // client's must not.
            await Act(() => page.FindAll("a.nav-link").First(a => a.TextContent == "Движения баланса").ClickAsync(new MouseEventArgs()));
            page.WaitForAssertion(() => Assert.Contains("Списание по обмену", page.Markup), wait);
            Assert.DoesNotContain("Обмен отменен клиентом", page.Markup);

            // Partner sites work the same way: this client's site is shown and another client's is
            // not.
            await Act(() => page.FindAll("a.nav-link").First(a => a.TextContent == "Партнерки").ClickAsync(new MouseEventArgs()));
            page.WaitForAssertion(() => Assert.Contains("Сайт Петрова", page.Markup), wait);
            Assert.DoesNotContain("Канал Сидорова", page.Markup);
        }

        [Fact]
        public async Task BalanceHistoryLoadsWhenItsTabIsAlreadyOpen()
        {
            // The client is loaded straight from the repository and handed to the history
            // component, with no client page in between.
            var client = (await Repository.GetClient(500)).Value;
            // The balance tab is the only one, so it is the active one from the start.
            var tabs = Render<TabsNode>(p => p.Add(x => x.ID, "clientTabs")
                .AddChildContent<TabNode>(t => t.Add(x => x.Title, "Движения баланса")
                    .AddChildContent<ClientBalanceHistory>(h => h.Add(x => x.Client, client))));

            // No tab is clicked here, so the history has to load while its tab is already open,
            // with no tab-switch event.
            tabs.WaitForAssertion(() => Assert.Contains("Списание по обмену", tabs.Markup), wait);
        }

        [Fact]
        public async Task BlackListShowsEntriesWithTheirLinks()
        {
            var page = Render<BlackListPage>();
            // The table is found inside the rendered page, and SettingsChanged is called on the
            // renderer's dispatcher through InvokeAsync, not from the test thread.
            var table = page.FindComponent<TableTemplate<BlackList>>();
            await page.InvokeAsync(() => table.Instance.SettingsChanged());

            page.WaitForAssertion(() => Assert.Contains("203.0.113.66", page.Markup), wait);
            Assert.Contains("[Мошенник]", page.Markup);
            Assert.Contains("2200 **** **** 6666", page.Markup);
            Assert.Contains("+7 999 000-00-13", page.Markup);
            Assert.Contains("Ольга (оператор)", page.Markup);
            // Checks the raw markup string, so the link must be written with single quotes to
            // match.
            Assert.Contains("href='/client/503'", page.Markup);
        }

        [Fact]
        public async Task BlackListRecordIsCreatedAndDeleted()
        {
            // Rendered without an id, so the page starts a new record.
            var create = Render<BlackListRecordPage>();
            create.WaitForAssertion(() => Assert.Contains("IP адрес", create.Markup), wait);
            // The IP field is found through the input group whose label text names it, not by
            // position.
            await Act(() => create.FindAll(".input-group").First(g => g.TextContent.Contains("IP адрес")).QuerySelector("input").ChangeAsync(new ChangeEventArgs { Value = "192.0.2.7" }));
            await Act(() => create.FindAll("button").First(b => b.TextContent == "Сохранить").ClickAsync(new MouseEventArgs()));
            // Besides the IP, the stored record must carry manager ID 1, which the test never
            // enters.
            create.WaitForAssertion(() => Assert.Contains(Store.List<BlackList>(), b => b.IPAddr == "192.0.2.7" && b.ManagerID == 1), wait);

            // With id "500" the same page opens an existing record, shown by its reason and IP
            // value.
            var page = Render<BlackListRecordPage>(p => p.Add(x => x.id, "500"));
            page.WaitForAssertion(() => Assert.Contains("Мошенник", page.Markup), wait);
            Assert.Contains(page.FindAll("input"), i => i.GetAttribute("value") == "203.0.113.66");
            await Act(() => page.FindAll("button").First(b => b.TextContent == "Удалить").ClickAsync(new MouseEventArgs()));
            // The test expects a second button with the same text after the first click and
            // presses that one to confirm.
            await Act(() => page.FindAll("button").Where(b => b.TextContent == "Удалить").ElementAt(1).ClickAsync(new MouseEventArgs()));
            page.WaitForAssertion(() => Assert.Null(Store.Find<BlackList>(500)), wait);
            // After deleting, the page must both remove record 500 and navigate back to the list.
            page.WaitForAssertion(() => Assert.EndsWith("/blacklist", Services.GetRequiredService<NavigationManager>().Uri), wait);
        }

        [Fact]
        public async Task ReviewsAreModeratedEditedCreatedAndDeleted()
        {
            var page = Render<ReviewsPage>();
            // Waits until the review table has its Settings before calling refresh directly.
            page.WaitForAssertion(() => Assert.NotNull(page.FindComponent<TableTemplate<Review>>().Instance.Settings), wait);
            await page.InvokeAsync(() => page.Instance.refresh());
            page.WaitForAssertion(() => Assert.Contains("Быстрый обмен", page.Markup), wait);
            // Not yet moderated, and not the service's own: marked.
            Assert.Contains("text-danger", page.FindAll("tbody tr").First(r => r.TextContent.Contains("Анна")).ClassName);

            // The box in the row flips moderation at once.
            await Act(() => page.FindAll("tbody tr").First(r => r.TextContent.Contains("Анна")).QuerySelector("input").ChangeAsync(new ChangeEventArgs { Value = true }));
            // Changing the row checkbox alone stores PassModeration; no save button is pressed.
            page.WaitForAssertion(() => Assert.True(Store.Find<Review>(501).PassModeration), wait);

            // Selected in the table, edited and saved.
            await Act(() => page.FindAll("tbody tr").First(r => r.TextContent.Contains("Быстрый обмен")).ClickAsync(new MouseEventArgs()));
            await Act(() => page.Find("input[placeholder=Имя]").ChangeAsync(new ChangeEventArgs { Value = "Иван П." }));
            await Act(() => page.FindAll("button").First(b => b.TextContent == "Сохранить").ClickAsync(new MouseEventArgs()));
            // The row that was clicked is review 500, so its stored Nick must show the edited
            // name.
            page.WaitForAssertion(() => Assert.Equal("Иван П.", Store.Find<Review>(500).Nick), wait);

            // A new review is the service's own (client 1).
            await Act(() => page.FindAll("button").First(b => b.TextContent == "Создать").ClickAsync(new MouseEventArgs()));
            await Act(() => page.Find("input[placeholder=Имя]").ChangeAsync(new ChangeEventArgs { Value = "Поддержка" }));
            await Act(() => page.Find("textarea").ChangeAsync(new ChangeEventArgs { Value = "Работаем круглосуточно" }));
            await Act(() => page.FindAll("button").First(b => b.TextContent == "Сохранить").ClickAsync(new MouseEventArgs()));
            // A new review gets client ID 1 and an ID above 503, past the seeded reviews.
            page.WaitForAssertion(() => Assert.Contains(Store.List<Review>(), r => r.Nick == "Поддержка" && r.ClientID == 1 && r.ID > 503), wait);

            await Act(() => page.FindAll("tbody tr").First(r => r.TextContent.Contains("Заходите на наш сайт")).ClickAsync(new MouseEventArgs()));
            await Act(() => page.FindAll("button").First(b => b.TextContent == "Удалить").ClickAsync(new MouseEventArgs()));
            await Act(() => page.FindAll("button").Where(b => b.TextContent == "Удалить").ElementAt(1).ClickAsync(new MouseEventArgs()));
            // The review found by its text is 502, and it must be gone from the store after the
            // confirming click.
            page.WaitForAssertion(() => Assert.Null(Store.Find<Review>(502)), wait);
        }

        [Fact]
        public async Task NewReviewGetsFiveStars()
        {
            var page = Render<ReviewsPage>();
            // No refresh is called here; creating works without the table having loaded rows.
            await Act(() => page.FindAll("button").First(b => b.TextContent == "Создать").ClickAsync(new MouseEventArgs()));
            await Act(() => page.Find("input[placeholder=Имя]").ChangeAsync(new ChangeEventArgs { Value = "Поддержка" }));
            await Act(() => page.Find("textarea").ChangeAsync(new ChangeEventArgs { Value = "Работаем круглосуточно" }));
            await Act(() => page.FindAll("button").First(b => b.TextContent == "Сохранить").ClickAsync(new MouseEventArgs()));
            // Stars is never set by the test, so 5 comes from how a new review is created.
            page.WaitForAssertion(() => Assert.Equal(5, Store.List<Review>().Single(r => r.Nick == "Поддержка").Stars), wait);
        }

        [Fact]
        public async Task ReviewRouteWithAnIdShowsOnlyThatReview()
        {
            // The id "502" narrows the list: that review's text appears and the other one's does
            // not.
            var page = Render<ReviewsPage>(p => p.Add(x => x.id, "502"));
            page.WaitForAssertion(() => Assert.NotNull(page.FindComponent<TableTemplate<Review>>().Instance.Settings), wait);
            await page.InvokeAsync(() => page.Instance.refresh());
            page.WaitForAssertion(() => Assert.Contains("Заходите на наш сайт", page.Markup), wait);
            Assert.DoesNotContain("Быстрый обмен", page.Markup);
        }

        [Fact]
        public async Task EmptyRecordsAreRefused()
        {
            // A black list entry naming nothing to bar.
            var blank = Render<BlackListRecordPage>();
            // Waits for the form's inputs so the click lands on a rendered form.
            blank.WaitForAssertion(() => Assert.NotEmpty(blank.FindAll("input")), wait);
            await Act(() => blank.FindAll("button").First(b => b.TextContent == "Сохранить").ClickAsync(new MouseEventArgs()));
            // Saving an empty record must show the error alert naming the missing client.
            blank.WaitForAssertion(() => Assert.Contains("Укажите клиента", blank.Find(".alert-danger").TextContent), wait);
            // The count stays at the four seeded entries, so nothing was stored.
            Assert.Equal(4, Store.List<BlackList>().Count);

            // A review without text.
            var reviews = Render<ReviewsPage>();
            await Act(() => reviews.FindAll("button").First(b => b.TextContent == "Создать").ClickAsync(new MouseEventArgs()));
            await Act(() => reviews.FindAll("button").First(b => b.TextContent == "Сохранить").ClickAsync(new MouseEventArgs()));
            // A new review with no text is refused with an error alert, and the count of four
            // seeded reviews below shows nothing was stored.
            reviews.WaitForAssertion(() => Assert.Contains("Пустой текст отзыва", reviews.Find(".alert-danger").TextContent), wait);
            Assert.Equal(4, Store.List<Review>().Count);
        }

        [Fact]
        public async Task UnknownIdsAndBadRolesAreErrors()
        {
            // Code is cast to int and compared with the HTTP not-found status; each lookup or
            // delete of id 999 must return 404.
            Assert.Equal(404, (int)(await Repository.GetClient(999)).Code);
            Assert.Equal(404, (int)(await Repository.GetBlackListRecord(999)).Code);
            Assert.Equal(404, (int)(await Repository.BlackListDelete(999)).Code);
            Assert.Equal(404, (int)(await Repository.ReviewDelete(999)).Code);

            var users = Services.GetRequiredService<UserRepository>();
            // A name of only a space is refused; so is "managers".
            Assert.False((await users.RoleUpdate(new Role { Name = " " })).Success);
            Assert.False((await users.RoleUpdate(new Role { Name = "managers" })).Success);
            // A role still held by users stays; an unused one goes.
            Assert.False((await users.RoleDelete("r-clients")).Success);
            // Deleting r-clients was refused because users still hold it, while r-support, held by
            // none, is removed.
            Assert.True((await users.RoleDelete("r-support")).Success);
            Assert.DoesNotContain(Store.List<Role>(), r => r.Id == "r-support");
            // r-clients still lists its four users in this order, so the refused delete left its
            // membership as it was.
            Assert.Equal(new[] { "ivan.petrov", "anna.s", "sidorov", "olga.k" }, (await users.RoleUsers("r-clients")).Select(u => u.UserName));
        }
    }
}
