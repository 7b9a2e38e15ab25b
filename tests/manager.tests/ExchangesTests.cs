/*
 * Bunit tests for the exchange list, exchange card, manage page, active list and link pages, plus
 * direct Repository calls for exchange state changes and recalculation. Pages that load on timers
 * are driven by calling their private refresh method through tick, then polled with until or
 * WaitForAssertion. Clicks that race a page's own redraws go through act, which runs on the
 * renderer's dispatcher. The Store, Repository and Storage.ManualTransfer are shared with the
 * pages, so each test checks its outcome there after acting on the markup.
 */
using System.Reflection;
using AngleSharp.Dom;
using Bunit;
using manager.client.Pages;
using manager.client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using shared;

namespace manager.tests
{
    public class ExchangesTests : PageTest
    {
        static readonly TimeSpan wait = TimeSpan.FromSeconds(10);

        Exchange stored(int id) => Store.Find<Exchange>(id);

        public ExchangesTests()
        {
            // Every test gets a fixed 1400 by 900 browser size, so a page asking
            // JsFunctions.getDimensions receives it without a browser.
            JSInterop.Setup<BrowserDimension>("JsFunctions.getDimensions").SetResult(new BrowserDimension { Width = 1400, Height = 900 });
        }

        /// <summary>What the page's refresh timer calls on each tick, run on the renderer's dispatcher.</summary>
        static Task tick<T>(IRenderedComponent<T> page) where T : Microsoft.AspNetCore.Components.IComponent =>
            page.InvokeAsync(() => (Task)typeof(T).GetMethod("refresh", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page.Instance, null));

        /// <summary>
        /// Repeats a step (a redraw, a refresh tick) until the condition holds, for what the pages
        /// do off the renderer: the table applies its filter values and asks for its redraw there,
        /// and the manage page's timer ticks run beside the test's own.
        /// </summary>
        static async Task<bool> until(Func<bool> condition, Func<Task> step)
        {
            // At most 100 rounds of a 100 ms delay then a step, about 10 s, and the condition is
            // checked before the first delay so an already true condition costs nothing.
            for (var i = 0; i < 100 && !condition(); i++)
            {
                await Task.Delay(100);
                await step();
            }
            // The result is returned rather than asserted, so callers either wrap it in
            // Assert.True or ignore it and rely on later assertions.
            return condition();
        }

        static Func<Task> redraw<T>(IRenderedComponent<T> page) where T : Microsoft.AspNetCore.Components.IComponent =>
            () => { page.Render(); return Task.CompletedTask; };

        /// <summary>
        /// The exchange card redraws itself on its timer; the element is found and its event sent
        /// in one turn of the renderer's dispatcher, so no redraw comes between.
        /// </summary>
        void act(Action action) => Renderer.Dispatcher.InvokeAsync(action).GetAwaiter().GetResult();

        static IElement button<T>(IRenderedComponent<T> page, string text) where T : Microsoft.AspNetCore.Components.IComponent =>
            page.FindAll("button").First(b => b.TextContent.Trim() == text);

        [Fact]
        public async Task ExchangesListShowsRecordsAndFiltersByStateAndPaySystem()
        {
            var page = Render<ExchangesPage>();
            await tick(page);
            // The result is ignored here; the assertions that follow fail if the data never
            // arrived.
            await until(() => page.Markup.Contains("Карта RUB"), redraw(page));
            Assert.Contains("[108]", page.Markup);
            Assert.Contains("[101]", page.Markup);
            Assert.Contains("ivan.petrov", page.Markup);
            Assert.Contains("Карта RUB", page.Markup);

            // The state column filters through the posted settings.
            page.FindComponent<ColumnExchangeState>().Find("select").Change(ExchangeStates.Manual.ToString());
            // After the state filter changes, the test polls redraws until exchange 101 leaves the
            // list.
            Assert.True(await until(() => !page.Markup.Contains("[101]"), redraw(page)));
            Assert.Contains("[102]", page.Markup);

            // As does the pay system column: none of the manual ones is paid in by SEPA.
            page.FindComponents<ColumnPaySys>()[0].Find("select").Change(PaySystemIds.SEPA.ToString());
            Assert.True(await until(() => !page.Markup.Contains("[102]"), redraw(page)));

            // "Все" clears the state filter: 104, paid in by SEPA but not manual, comes back.
            var state = page.FindComponent<ColumnExchangeState>();
            // The Все option is found by its text and its value attribute is sent, so the test
            // does not depend on what value that option carries.
            state.Find("select").Change(state.FindAll("option").First(o => o.TextContent == "Все").GetAttribute("value"));
            Assert.True(await until(() => page.Markup.Contains("[104]"), redraw(page)));
        }

        [Fact]
        public async Task ExchangeCardShowsTheExchangeAndSavesItsNotes()
        {
            var page = Render<ExchangePage>(p => p.Add(x => x.id, "102"));
            await tick(page);
            page.WaitForAssertion(() => Assert.Contains("Метод расчета", page.Markup), wait);
            Assert.Contains("anna.k", page.Markup);
            // Client contacts, both sides, the tasks with their operations, the profit table, the history.
            Assert.Contains("@anna_k", page.Markup);
            Assert.Contains("Карта USD", page.Markup);
            Assert.Contains("card-550201", page.Markup);
            Assert.Contains("Добавить операцию", page.Markup);
            Assert.Contains("Отправить платеж", page.Markup);
            Assert.Contains("Создан клиентом", page.FindComponent<ExchangeStateHistory>().Markup);

            act(() => page.Find("textarea[placeholder=Примечания]").Change("Клиент звонил"));
            // The notes are saved from the change event alone, with no save button, and the Store
            // is polled until the text arrives.
            page.WaitForAssertion(() => Assert.Equal("Клиент звонил", stored(102).Description), wait);
        }

        /// <summary>Opens the exchange card's send-payment PIN dialog for task 104.</summary>
        async Task<IRenderedComponent<DialogPIN>> openSendPayment(IRenderedComponent<ExchangePage> page)
        {
            await tick(page);
            page.WaitForAssertion(() => Assert.Contains("Отправить платеж", page.Markup), wait);
            // The click runs on the dispatcher so the page cannot redraw between finding the
            // button and clicking it.
            await page.InvokeAsync(() => button(page, "Отправить платеж").Click());
            // Several PIN dialogs may be rendered; the one with ID transferSend is the
            // send-payment dialog.
            var dialog = page.FindComponents<DialogPIN>().First(d => d.Instance.ID == "transferSend");
            dialog.WaitForAssertion(() => Assert.Contains("Для задачи: 104", dialog.Markup), wait);
            return dialog;
        }

        static async Task confirm(IRenderedComponent<DialogPIN> dialog, string pin)
        {
            // The PIN change and the confirm click are two separate dispatcher calls, so the typed
            // value is bound before the button is pressed.
            await dialog.InvokeAsync(() => dialog.Find("input[type=password]").Change(pin));
            await dialog.InvokeAsync(() => dialog.FindAll("button").First(b => b.TextContent == "Подтвердить").Click());
        }

        [Fact]
        public async Task ExchangeCardSendsThePaymentToTheManualTransfer()
        {
            var page = Render<ExchangePage>(p => p.Add(x => x.id, "102"));
            var dialog = await openSendPayment(page);
            await confirm(dialog, "0000");
            dialog.WaitForAssertion(() => Assert.Contains("Неверный PIN", dialog.Markup), wait);
            // A wrong PIN leaves task 104 in Created, so nothing was locked.
            Assert.Equal(TransferTaskStates.Created, Store.Find<TransferTask>(104).State);

            await confirm(dialog, "1234");
            // The right PIN navigates to the transfer-create page, so the test reads the
            // NavigationManager's URI.
            page.WaitForAssertion(() => Assert.EndsWith("/transfercreate", Services.GetRequiredService<NavigationManager>().Uri), wait);
            Assert.Equal(TransferTaskStates.lockedForSender, Store.Find<TransferTask>(104).State);
            Assert.Equal(ExchangeStates.Recheck, stored(102).State);
            // Storage.ManualTransfer carries the task to the transfer-create page, and it must be
            // task 104.
            Assert.Equal(104, Storage.ManualTransfer.Task.ID);
        }

        [Fact]
        public async Task ExchangeCardSendsThePaymentOfATaskWithNoSourceYet()
        {
            // The task loses its source before the page is rendered, so the card loads it already
            // without one.
            Store.Find<TransferTask>(104).SourceID = null;
            var page = Render<ExchangePage>(p => p.Add(x => x.id, "102"));
            var dialog = await openSendPayment(page);
            await confirm(dialog, "1234");

            page.WaitForAssertion(() => Assert.EndsWith("/transfercreate", Services.GetRequiredService<NavigationManager>().Uri), wait);
            Assert.Equal(104, Storage.ManualTransfer.Task.ID);
            // The handed-over task keeps a null Source rather than failing the send.
            Assert.Null(Storage.ManualTransfer.Task.Source);
        }

        [Fact]
        public async Task ExchangeCardClearsTheManager()
        {
            var page = Render<ExchangePage>(p => p.Add(x => x.id, "102"));
            await tick(page);
            act(() => page.Find(".clear-manager").Click());
            // Clearing needs a confirmation step that is drawn first; WaitForAssertion uses its
            // default timeout here.
            page.WaitForAssertion(() => Assert.Contains("Удалить текущую привязку", page.Markup));
            act(() => page.FindAll("button").First(b => b.TextContent == "Очистить").Click());
            page.WaitForAssertion(() => Assert.Null(stored(102).Manager), wait);
        }

        [Fact]
        public async Task BlackListAddNeedsAReasonAndListsTheExchangeParts()
        {
            var page = Render<ExchangePage>(p => p.Add(x => x.id, "102"));
            await tick(page);
            // The count is taken before acting, so new entries can later be picked out with Skip.
            var before = Store.List<BlackList>().Count;

            act(() => page.Find("span[title='В черный список']").Click());
            page.WaitForAssertion(() => Assert.Contains("Добавление в черный список", page.Markup));
            act(() => page.FindAll("button").First(b => b.TextContent == "Добавить").Click());
            page.WaitForAssertion(() => Assert.Contains("Укажите причину", page.Markup), wait);
            // Without a reason the add is refused, and the list length is unchanged.
            Assert.Equal(before, Store.List<BlackList>().Count);

            act(() => page.Find("textarea[placeholder=Причина]").Change("Возвратный платеж"));
            act(() => page.FindAll("button").First(b => b.TextContent == "Добавить").Click());
            page.WaitForAssertion(() => Assert.DoesNotContain("Добавление в черный список", page.Markup), wait);
            // Entries are taken as those appended after the earlier count, which assumes new ones
            // go at the end.
            var added = Store.List<BlackList>().Skip(before).ToList();
            // The client with its address, the two accounts of the client, its contact.
            Assert.Contains(added, b => b.ClientID == 103 && b.IPAddr == "203.0.113.12");
            Assert.Contains(added, b => b.AccountID == 103);
            Assert.Contains(added, b => b.AccountID == 104);
            Assert.Contains(added, b => b.Contact == "@anna_k");
            // Every new entry carries the typed reason as its description.
            Assert.All(added, b => Assert.Equal("Возвратный платеж", b.Description));
        }

        [Fact]
        public async Task ManagePageChangesStateWithThePin()
        {
            var page = Render<ManagePage>(p => p.Add(x => x.id, "107"));
            // The step is a refresh tick rather than a redraw, because the manage page loads its
            // exchange on ticks.
            Assert.True(await until(() => page.Markup.Contains("anna.k"), () => tick(page)));
            Assert.Contains("Пересчет по задачам", page.Markup);

            // The button is looked up without clicking, which asserts that the Manual action is
            // offered.
            button(page, ExchangeStates.Manual.ToText());
            button(page, ExchangeStates.Failed.ToText()).Click();
            var dialog = page.FindComponents<DialogPIN>().First(d => d.Instance.ID == "exchangeState");
            dialog.Find("input[type=password]").Change("0000");
            dialog.FindAll("button").First(b => b.TextContent == "Подтвердить").Click();
            dialog.WaitForAssertion(() => Assert.Contains("Неверный PIN", dialog.Markup), wait);
            // After a wrong PIN exchange 107 stays in Stopped.
            Assert.Equal(ExchangeStates.Stopped, stored(107).State);

            dialog.Find("input[type=password]").Change("1234");
            dialog.FindAll("button").First(b => b.TextContent == "Подтвердить").Click();
            page.WaitForAssertion(() => Assert.Equal(ExchangeStates.Failed, stored(107).State), wait);
            // A successful change also appends a Failed line to the exchange's state history.
            Assert.Contains(stored(107).StateLines, l => l.State == ExchangeStates.Failed);
        }

        [Fact]
        public async Task ManagePageOpensTheBlackNotesOfAFlaggedExchange()
        {
            var page = Render<ManagePage>(p => p.Add(x => x.id, "103"));
            Assert.True(await until(() => page.Markup.Contains("Добавление в черный список"), () => tick(page)));
            // Tabs are found again each time by exact title, because each redraw replaces the
            // elements.
            IElement tab(string title) => page.FindAll("a.nav-link").First(a => a.TextContent == title);
            Assert.Contains("active", tab("Импортированные записи").ClassName);
            // A tick of the page's own timer may have chosen the tab before it was drawn; choosing it
            // again, as a user would, loads its notes here.
            act(() => tab("Добавить запись").Click());
            act(() => tab("Импортированные записи").Click());
            page.WaitForAssertion(() => Assert.Contains("Карта числится в жалобах", page.Markup), wait);
            // Verification passes without the PIN dialog.
            button(page, ExchangeStates.AuthenticationSuccess.ToText()).Click();
            // The state is changed directly by the click, so WaitForAssertion only waits for the
            // Store update.
            page.WaitForAssertion(() => Assert.Equal(ExchangeStates.AuthenticationSuccess, stored(103).State), wait);
        }

        [Fact]
        public async Task ActiveListsOpenExchangesAndTakesOneToManual()
        {
            await Repository.Login("manager@example.com", "manager");
            var page = Render<Active>();
            await tick(page);
            // Only rows whose first cell starts with 10 are counted, leaving out rows for other
            // exchanges.
            Assert.Equal(6, page.FindAll("tbody tr").Count(r => r.FirstElementChild.TextContent.StartsWith("10")));
            // Finished and failed exchanges are not active; those waiting for an operator come first.
            Assert.DoesNotContain(page.FindAll("tbody tr"), r => r.FirstElementChild.TextContent == "101");
            // The first such row must be 102, which puts it ahead of the others.
            Assert.Equal("102", page.FindAll("tbody tr").Select(r => r.FirstElementChild.TextContent).First(id => id.StartsWith("10")));
            // Exchange 103 is marked by the black-listed class on its row.
            Assert.Contains("black-listed", page.FindAll("tbody tr").First(r => r.FirstElementChild.TextContent == "103").ClassName);

            var row = page.FindAll("tbody tr").First(r => r.FirstElementChild.TextContent == "104");
            row.QuerySelectorAll("button").First(b => b.TextContent == "Ручное").Click();
            page.WaitForAssertion(() => Assert.Equal(ExchangeStates.Manual, stored(104).State), wait);
            // The taken exchange is expected to get a manager named Manager.
            Assert.Equal("Manager", stored(104).Manager?.Name);
        }

        [Fact]
        public void LinkShowsTheLinkedRecord()
        {
            var page = Render<Link>(p => p.Add(x => x.type, "5").Add(x => x.id, "101"));
            // The record is shown as JSON, so the test looks for its ID field in that text.
            page.WaitForAssertion(() => Assert.Contains("\"ID\":101", page.Find("#linkInfoJson").TextContent), wait);
            Assert.Contains("Объект Exchange #101", page.Markup);

            var missing = Render<Link>(p => p.Add(x => x.type, "5").Add(x => x.id, "999"));
            missing.WaitForAssertion(() => Assert.Contains("Объект Exchange #999", missing.Markup), wait);
            // A missing record still shows the title but leaves the JSON block empty.
            Assert.Equal("", missing.Find("#linkInfoJson").TextContent);
        }

        [Fact]
        public async Task StateChangesFollowTheAllowedStepsAndThePin()
        {
            // A finished exchange offers nothing and refuses any change.
            Assert.Empty((await Repository.GetExchangeManage(101)).NextActions);
            var closed = await Repository.ExchangeChangeState(101, ExchangeStates.Manual, "00");
            // The code is cast to int because it is compared to plain numbers such as 409.
            Assert.Equal(409, (int)closed.Code);
            // Manual handling needs no PIN; sending the payment does.
            Assert.Equal(0, (int)(await Repository.ExchangeChangeState(108, ExchangeStates.Manual, "00")).Code);
            Assert.Equal(401, (int)(await Repository.ExchangeChangeState(108, ExchangeStates.Recheck, "00")).Code);
            // The refused Recheck leaves the exchange in the Manual state set just before it.
            Assert.Equal(ExchangeStates.Manual, stored(108).State);
            Assert.Equal(404, (int)(await Repository.ExchangeChangeState(999, ExchangeStates.Manual, "00")).Code);
            // GetExchange returns null for an unknown id rather than an error result.
            Assert.Null(await Repository.GetExchange(999));
        }

        [Fact]
        public async Task RecalcTakesTheOutSumFromTheLiveOutgoingTasks()
        {
            var recalc = await Repository.RecalcByOutTasks(102);
            // The recalculated out sum is both returned and written to the stored exchange.
            Assert.Equal(0.0103m, recalc.Value.OutSumValue);
            Assert.Equal(0.0103m, stored(102).OutSumValue);
            // Exchange 107's only outgoing task was cancelled; 104 has none.
            Assert.Equal(400, (int)(await Repository.RecalcByOutTasks(107)).Code);
            Assert.Equal(400, (int)(await Repository.RecalcByOutTasks(104)).Code);
        }
    }
}
