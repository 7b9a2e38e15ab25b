/*
 * Drives the manager client's account pages through bUnit renders that talk to the in-process API
 * server, then checks both the markup and the records the server holds afterwards. A test renders
 * a page or an editor, waits for its data, acts on its inputs and buttons, and reads Store to
 * prove the action reached the server rather than only changing the view. Refusals such as a wrong
 * PIN, a missing field or an unknown ID are also checked by calling Repository directly, without a
 * page. Tick, Wait and Click carry the timing: lists refresh off the renderer's thread, so tests
 * run the refresh themselves and retry assertions for up to ten seconds.
 */
using System.Net.Http.Headers;
using System.Reflection;
using AngleSharp.Dom;
using api;
using Bunit;
using manager.client.Pages;
using manager.client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.TestHost;
using shared;

namespace manager.tests
{
    /// <summary>
    /// Tests use fixed record IDs (101, 401 to 403, 410, 411, 413 and others) and the texts of
    /// those records, so they depend on the records loaded at start and on what earlier steps in
    /// the same test changed.
    /// </summary>
    public class AccountsTests : PageTest
    {
        /// <summary>Runs a page's own refresh (what its timer calls) on the renderer's thread.</summary>
        /// A table fed with filter values redraws from a background task, which only the browser's
        /// single thread allows; the page is drawn again here instead.
        static async Task Tick<T>(IRenderedComponent<T> page, string method = "refresh") where T : IComponent
        {
            // The method is looked up by name with reflection, public or not, and its result is
            // cast to Task. The named method must therefore exist on T, take no arguments and
            // return a Task, or the lookup, Invoke or cast throws. InvokeAsync runs it on the
            // renderer's dispatcher.
            await page.InvokeAsync(() => (Task)typeof(T).GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(page.Instance, null));
            // Redraws the page with whatever state the refresh left; wrapping Render in Wait
            // retries it if it throws, within the time limit.
            Wait(page, () => page.Render());
        }

        /// <summary>
        /// Logs in through Repository, then reads the user through Storage; the balance adjustment
        /// tests call this before rendering their page.
        /// </summary>
        async Task SignIn()
        {
            await Repository.Login("manager@example.com", "manager");
            await Storage.ReadUser(true);
        }

        /// <summary>The stand-in answers through the whole pipeline; give it time on a busy machine.</summary>
        static void Wait<T>(IRenderedComponent<T> page, Action assertion) where T : IComponent =>
            page.WaitForAssertion(assertion, TimeSpan.FromSeconds(10));

        /// <summary>
        /// xUnit builds a new instance of the class for each test, so this warm-up call runs before
        /// every test; a constructor cannot await, hence the blocking GetResult.
        /// </summary>
        public AccountsTests()
        {
            // The stand-in's first answer in a process is slow (start-up); take it before rendering.
            Repository.GetPaySystems().GetAwaiter().GetResult();
        }

        [Fact]
        public async Task AccountsListShowsPayAccountsWithOwners()
        {
            // The list fills only when its refresh runs, so Tick is called instead of waiting for
            // the page's timer.
            var page = Render<AccountsPage>();
            await Tick(page);
            Wait(page, () =>
            {
                // Values are matched as plain text in the markup, so a change of spacing or format
                // on the page breaks these checks even when the data is right.
                Assert.Contains("4276 0000 1111 0410", page.Markup);
                Assert.Contains("450 : Иван Петров", page.Markup);
                Assert.Contains("Не указан", page.Markup);
            });
        }

        [Fact]
        public void PayAccountEditSavesTheRecord()
        {
            // The id parameter is a string, as it would come from a route.
            var page = Render<AccountPage>(p => p.Add(x => x.id, "410"));
            // The owner and the pay system arrive in separate loads, so each is waited for on its
            // own before anything is edited.
            Wait(page, () => Assert.Contains("владелец[450:Иван Петров]", page.Markup));
            Wait(page, () => Assert.Contains("Сбербанк", page.Markup));

            // The input is found by its current value, which exists only after the record has
            // loaded; Change raises the bound event as a user's typing would.
            Wait(page, () => page.Find("input[value='4276 0000 1111 0410']").Change("4276 0000 1111 9999"));
            // This checkbox is the one whose effect is later read back as the Authorized flag.
            Wait(page, () => page.Find("input#customCheck1").Change(true));
            // Single demands exactly one button with this exact text, so a second save button on
            // the page fails the test.
            Wait(page, () => page.FindAll("button").Single(b => b.TextContent == "Сохранить").Click());

            Wait(page, () =>
            {
                // Reads the server's copy of the record, proving the save went through the API.
                var stored = Store.Find<PaySysAccount>(410);
                Assert.Equal("4276 0000 1111 9999", stored.Record);
                Assert.True(stored.Authorized);
            });
        }

        [Fact]
        public void PayAccountWithoutCurrencyOffersNoneByName()
        {
            // Account 413 has no currency, so the currency list must mark option 0, the none
            // entry, as selected.
            var page = Render<AccountPage>(p => p.Add(x => x.id, "413"));
            // The pay system name is waited for first, since the currency options only exist after
            // the record has loaded.
            Wait(page, () => Assert.Contains("SEPA EUR", page.Markup));
            Assert.Equal("Не выбрана", page.Find("option[value='0'][selected]").TextContent);
        }

        [Fact]
        public void RawHistoryShowsTheAccountOperations()
        {
            // The account is passed as AccountId, a string, unlike the id parameter of the other
            // pages.
            var page = Render<AccountRawHistoryPage>(p => p.Add(x => x.AccountId, "401"));
            Wait(page, () =>
            {
                Assert.Contains("4111 1111 1111 0401", page.Markup);
                // The raw history shows amounts as stored, without padding to two decimals;
                // compare the balances page below.
                Assert.Contains("5230.5", page.Markup);
                Assert.Contains("-80", page.Markup);
            });
        }

        /// <summary>
        /// Matches trimmed button text and takes the first match, so on a page with two buttons of
        /// the same text the first is clicked; with none, First throws and Wait retries.
        /// </summary>
        static void Click<T>(IRenderedComponent<T> page, string text) where T : IComponent =>
            page.FindAll("button").First(b => b.TextContent.Trim() == text).Click();

        [Fact]
        public async Task ManagedAccountsListAndCreate()
        {
            var page = Render<ManagedAccountsPage>();
            // The rows belong to the child list component, which loads on Refresh; it is run on
            // that component's dispatcher and the page drawn again so the rows reach the markup.
            var list = page.FindComponent<ManagedAccountList>();
            await list.InvokeAsync(() => list.Instance.Refresh());
            page.Render();
            Wait(page, () =>
            {
                Assert.Contains("Карта USD основная", page.Markup);
                // A disabled account is shown with its name followed by a suffix in parentheses.
                Assert.Contains("SEPA EUR (отключен)", page.Markup);
                // The tag must be the whole text of an element, hence the angle brackets around
                // it.
                Assert.Contains(">VIP<", page.Markup);
            });
            // Only 402 and 403 allow simultaneous operations.
            Assert.Equal(2, page.FindAll("input[title='Возможны одновременные операции']").Count(i => i.HasAttribute("checked")));

            // Opens the create dialog; the following steps work only inside its modal body.
            Wait(page, () => Click(page, "Создать"));
            Wait(page, () => Assert.Contains("Создание управляемого счета", page.Markup));
            Wait(page, () => page.FindAll(".modal-body select")[0].Change("2"));                      // Карта (pay systems 1, 2, 10, ...)
            // [^1] takes the last modal body on the page, where the currency options of the chosen
            // kind must appear before the second select is set.
            Wait(page, () => Assert.Contains("Карта USD", page.FindAll(".modal-body")[^1].InnerHtml));
            Wait(page, () => page.FindAll(".modal-body select")[1].Change("0"));   // Карта USD
            // [^3] counts from the end of the modal's text inputs, so the record field is found by
            // how many inputs follow it.
            Wait(page, () => page.FindAll(".modal-body input.form-control")[^3].Change("4000 1234 5678 0001"));
            // The dialog's footer must hold exactly one button, the one that submits.
            Wait(page, () => page.FindAll(".modal-footer button").Single().Click());

            Wait(page, () =>
            {
                // The new managed account is the only one with an ID above 413, and its pay
                // account is looked up under the same ID, so the test expects both records to
                // share it.
                var created = Store.List<PaySysManagedAccount>().Single(m => m.ID > 413);
                var account = Store.Find<PaySysAccount>(created.ID);
                Assert.Equal("4000 1234 5678 0001", account.Record);
                // The stored currency must be 2 after the second select was set to option 0.
                Assert.Equal((CurrencyIds)2, account.CurrencyID);
            });
        }

        [Fact]
        public async Task ManagedAccountsAreFilteredByPaySystem()
        {
            var page = Render<ManagedAccountsPage>();
            var list = page.FindComponent<ManagedAccountList>();
            await list.InvokeAsync(() => list.Instance.Refresh());
            Wait(page, () => Assert.Contains("Карта USD основная", page.Markup));
            // Reads the first cell of each body row, trimmed and joined by spaces, so expected
            // strings list IDs in table order, such as "401 402".
            string ids() => string.Join(" ", page.FindAll("tbody tr").Select(r => r.FirstElementChild.TextContent.Trim()));
            // The table hands the column its choices, and draws its rows, off the renderer; the
            // column and the page are drawn again here, as the browser would.
            async Task choose(string system)
            {
                Wait(page, () =>
                {
                    // The filter column is found by its header text, then drawn again so it holds
                    // the choices the table handed it.
                    var column = page.FindComponents<ColumnTemplate>().First(c => c.Markup.Contains("Платежная система"));
                    column.Render();
                    var select = column.Find("select");
                    // The option is picked by its shown text and its value attribute passed to
                    // Change, so the test does not rely on pay system IDs.
                    select.Change(select.QuerySelectorAll("option").First(o => o.TextContent == system).GetAttribute("value"));
                });
                // The list is refreshed with the new filter and the page drawn again before rows
                // are read.
                await list.InvokeAsync(() => list.Instance.Refresh());
                page.Render();
            }

            await choose("Bitcoin");
            // Filtering by one pay system leaves only account 403.
            Wait(page, () => Assert.Equal("403", ids()));
            await choose("Карта");
            Wait(page, () => Assert.Equal("401 402", ids()));
            await choose("Все");
            // Choosing all clears the filter, and all four managed accounts are listed again.
            Wait(page, () => Assert.Equal(4, page.FindAll("tbody tr").Count));
        }

        [Fact]
        public async Task ManagedAccountPageSavesAndSendsCredsOnPin()
        {
            var page = Render<ManagedAccountPage>(p => p.Add(x => x.id, "401"));
            // Tick loads the account and its settings, which the page would otherwise fetch on its
            // timer.
            await Tick(page);
            Wait(page, () =>
            {
                Assert.Contains("Карты: основной кабинет", page.Markup);
                Assert.Contains("Bank A", page.Markup);
                Assert.Contains("Прием в сутки", page.Markup);
            });

            // The name input is found by its placeholder, as it has no value selector that stays
            // stable while typing.
            Wait(page, () => page.Find("input[placeholder='Введите наименование счета']").Change("Карта USD резерв"));
            Wait(page, () => Click(page, "Сохранить"));
            // The server's record shows the new name once the save is answered.
            Wait(page, () => Assert.Equal("Карта USD резерв", Store.Find<PaySysManagedAccount>(401).Name));

            // Opens the dialog that asks for a PIN before the credentials are sent.
            Wait(page, () => Click(page, "Доступ"));
            Wait(page, () => page.Find("#SendCreds input[type=password]").Change("0000"));
            Wait(page, () => Click(page, "Подтвердить"));
            // A wrong PIN keeps the dialog open and shows the refusal inside it.
            Wait(page, () => Assert.Contains("Неверный PIN", page.Find("#SendCreds").InnerHtml));
            // The same dialog takes a second try; no reopening is needed.
            Wait(page, () => page.Find("#SendCreds input[type=password]").Change("1234"));
            Wait(page, () => Click(page, "Подтвердить"));
            Wait(page, () =>
            {
                Assert.Contains("cards-main", page.Markup);
                Assert.Contains("Отправлен", page.Markup);
                // After sending, the login and the sent status appear, but the password of those
                // credentials must not reach the markup.
                Assert.DoesNotContain("card-secret-1", page.Markup);
            });
        }

        [Fact]
        public async Task ManagedAccountEditLeavesTheParentsAccountUntilSaved()
        {
            // The editor gets the object loaded here as LastAccount, the parent's record, so the
            // test can watch that object.
            var account = await Repository.GetManagedAccount(401);
            var cancelled = false;
            // OnCancel is an Action parameter; the flag shows the editor called it when leaving.
            var edit = Render<ManagedAccountEdit>(p => p.Add(x => x.LastAccount, account).Add(x => x.OnCancel, (Action)(() => cancelled = true)));

            // Typed, then back to the list without saving: the parent's record keeps its name.
            Wait(edit, () => edit.Find("input[placeholder='Введите наименование счета']").Change("Карта USD резерв"));
            Wait(edit, () => Click(edit, "В список"));
            Assert.True(cancelled);
            // The parent's object keeps its loaded name, so the editor must have typed into its
            // own copy.
            Assert.Equal("Карта USD основная", account.Name);
        }

        [Fact]
        public async Task RefusedManagedAccountSaveKeepsTheParentsLinkedRecords()
        {
            var account = await Repository.GetManagedAccount(401);
            var edit = Render<ManagedAccountEdit>(p => p.Add(x => x.LastAccount, account));
            Wait(edit, () => Assert.NotEmpty(edit.FindAll("input[placeholder='Введите наименование счета']")));

            // The account is gone from the server meanwhile: the save is refused.
            Store.Delete<PaySysManagedAccount>(401);
            Wait(edit, () => Click(edit, "Сохранить"));
            Wait(edit, () => Assert.Contains("Счет не найден", edit.Markup));
            // After the refused save, the parent's linked records must still be set: an empty
            // answer must not be copied over them.
            Assert.Equal("4111 1111 1111 0401", account.Account?.Record);
            Assert.NotNull(account.Currency);
            Assert.NotNull(account.PaySystem);
            Assert.NotNull(account.Provider);
        }

        [Fact]
        public async Task NewLimitIsStoredOnceAndARefusalIsShown()
        {
            var account = await Repository.GetManagedAccount(401);
            var limits = Render<ManagedAccountLimits>(p => p.Add(x => x.Account, account));
            // One check icon is drawn per limit row; one limit exists at first.
            Wait(limits, () => Assert.Single(limits.FindAll(".oi-circle-check")));

            // Adds a blank row after the existing one, so index 1 is the new row from here on.
            Wait(limits, () => Click(limits, "Добавить"));
            // The icon's parent element is the clickable control that saves that row.
            Wait(limits, () => limits.FindAll(".oi-circle-check")[1].ParentElement.Click());
            Wait(limits, () => Assert.Equal(2, Store.List<AccountLimit>().Count(l => l.AccountID == 401)));

            // Saved again with another remainder: the same limit changes, no second one is made.
            Wait(limits, () => limits.FindAll("input[type=number]")[1].Change("123"));
            Wait(limits, () => limits.FindAll(".oi-circle-check")[1].ParentElement.Click());
            // After the second save the stored limit holds remainder 123, and the count of limits
            // for 401 stays at two.
            Wait(limits, () => Assert.Contains(Store.List<AccountLimit>(), l => l.AccountID == 401 && l.Remain == 123));
            Assert.Equal(2, Store.List<AccountLimit>().Count(l => l.AccountID == 401));

            // Its kind of limit withdrawn meanwhile: the server refuses, and the page says so.
            var setting = Store.List<AccountLimit>().Single(l => l.AccountID == 401 && l.Remain == 123).SettingID;
            // Find returns the object kept in Store's list, so setting Deleted here changes what
            // the server sees on the next request.
            Store.Find<AccountLimitSetting>(setting).Deleted = true;
            Wait(limits, () => limits.FindAll(".oi-circle-check")[1].ParentElement.Click());
            // The page shows the server's refusal text instead of failing silently.
            Wait(limits, () => Assert.Contains("Нет такого вида лимита", limits.Markup));
        }

        [Fact]
        public void PayAccountSystemSwitchClearsTheOldSystemsCurrency()
        {
            var page = Render<AccountPage>(p => p.Add(x => x.id, "410"));
            // The pay system name appears before its currencies, which load separately.
            Wait(page, () => Assert.Contains("Карта USD", page.Markup));
            // The card system's currency list has come (it adds "Не выбрана").
            Wait(page, () => Assert.Contains("Не выбрана", page.Markup));

            Wait(page, () => page.FindAll("select")[0].Change("12"));     // SEPA
            Wait(page, () => Assert.Contains("SEPA EUR", page.Markup));
            // Saving after the switch sends the record with the new pay system.
            Wait(page, () => page.FindAll("button").Single(b => b.TextContent == "Сохранить").Click());

            Wait(page, () => Assert.Equal((PaySystemIds)12, Store.Find<PaySysAccount>(410).PaySystemID));
            // CurrencyID is nullable; the card currency chosen before the switch must not stay
            // with the SEPA system.
            Assert.Null(Store.Find<PaySysAccount>(410).CurrencyID);
        }

        [Fact]
        public async Task LimitsAreAddedAndRemovedOnTheAccountPage()
        {
            var page = Render<ManagedAccountPage>(p => p.Add(x => x.id, "401"));
            await Tick(page);
            Wait(page, () => Assert.Single(page.FindAll(".oi-circle-check")));

            Wait(page, () => Click(page, "Добавить"));
            // A datetime-local input hands its value over with seconds.
            Wait(page, () => page.FindAll("input[type=datetime-local]")[1].Change("2026-12-20T10:30:00"));
            // Saves the new row, index 1 after the one existing limit.
            Wait(page, () => page.FindAll(".oi-circle-check")[1].ParentElement.Click());
            Wait(page, () => Assert.Equal(2, Store.List<AccountLimit>().Count(l => l.AccountID == 401)));
            // Expired is turned to local time before the comparison, so the typed value is
            // expected back as local time whatever form the server keeps.
            Assert.Equal(new DateTime(2026, 12, 20, 10, 30, 0), Store.List<AccountLimit>().Last(l => l.AccountID == 401).Expired.ToLocalTime());

            // The x icon of the first row removes that limit.
            Wait(page, () => page.FindAll(".oi-circle-x")[0].ParentElement.Click());
            // Find looks up a limit by its own ID, so null means the limit record with ID 401 is
            // gone.
            Wait(page, () => Assert.Null(Store.Find<AccountLimit>(401)));
        }

        [Fact]
        public async Task BalancesHistoryShowsDeltasOfTheAccount()
        {
            var page = Render<ManagedAccountBalancesPage>(p => p.Add(x => x.id, "401"));
            // The balances load through the page's refresh, run here directly.
            await Tick(page);
            Wait(page, () =>
            {
                // This page pads amounts to two decimals, unlike the raw history, so 5230.50 and
                // -80.00 appear with trailing zeros.
                Assert.Contains("5230.50", page.Markup);
                Assert.Contains("-80.00", page.Markup);
                Assert.Contains("230.50", page.Markup);
            });
        }

        [Fact]
        public async Task BalanceAdjustmentsListShowsAdjustments()
        {
            var page = Render<BalanceAdjustmentsPage>();
            await Tick(page);
            Wait(page, () =>
            {
                Assert.Contains("Возврат комиссии банка", page.Markup);
                Assert.Contains("[bc1qown0403wallet]", page.Markup);
                // Each adjustment shows the operator who made it next to the account record in
                // brackets.
                Assert.Contains("Ольга (оператор)", page.Markup);
            });
        }

        [Fact]
        public async Task NewBalanceAdjustmentIsSavedAfterPin()
        {
            await SignIn();
            var page = Render<BalanceAdjustmentPage>();
            await Tick(page);
            // The second select chooses the account; its option values are managed account IDs.
            Wait(page, () => page.FindAll("select")[1].Change("401"));
            Wait(page, () => page.Find("input[type=number]").Change("25"));
            Wait(page, () => page.Find("textarea").Change("Проверка"));
            // Saving without a PIN yet shows the answer code 401 before the refusal text.
            Wait(page, () => Click(page, "Сохранить"));
            Wait(page, () => Assert.Contains("401 Неверный PIN", page.Markup));

            // The PIN is typed in the dialog with id saveAdj, which the failed save left open.
            Wait(page, () => page.Find("#saveAdj input[type=password]").Change("1234"));
            Wait(page, () => Click(page, "Подтвердить"));
            Wait(page, () =>
            {
                var adj = Store.List<BalanceAdjustment>().Single(b => b.Description == "Проверка");
                Assert.Equal(25, adj.DeltaValue);
                // The account's operative value goes from 5230.50 to 5230.50 + 25 = 5255.50, so
                // storing the adjustment also moves the balance.
                Assert.Equal(5255.50m, Store.Find<PaySysManagedAccount>(401).OperativeValue);
            });
        }

        [Fact]
        public async Task NewBalanceAdjustmentIsResetToBlank()
        {
            await SignIn();
            var page = Render<BalanceAdjustmentPage>();
            await Tick(page);
            // The first of the shown figures is the account's current balance.
            string balance() => page.FindAll("div.form-control")[0].TextContent.Trim();
            Wait(page, () => page.FindAll("select")[1].Change("401"));
            Wait(page, () => page.Find("textarea").Change("Проверка"));
            // The balance is shown with a space between thousands and the currency after the
            // amount.
            Wait(page, () => Assert.Equal("5 230.50 USD", balance()));
            Wait(page, () => Click(page, "Сброс"));
            Wait(page, () =>
            {
                // After the reset the textarea may have no value attribute at all; GetAttribute
                // then gives null, counted as empty.
                Assert.Equal("", page.Find("textarea").GetAttribute("value") ?? "");
                Assert.Equal("", balance());
            });
        }

        [Fact]
        public async Task BalanceAdjustmentShowsAStoredOne()
        {
            await SignIn();
            // A stored adjustment is opened by its id, read only.
            var page = Render<BalanceAdjustmentPage>(p => p.Add(x => x.id, "403"));
            Wait(page, () =>
            {
                Assert.Contains("Сверка с выпиской", page.Markup);
                Assert.Contains("415", page.Markup);
                // The markup holds no button text for saving, so a stored adjustment cannot be
                // changed from this page.
                Assert.DoesNotContain(">Сохранить<", page.Markup);
            });
        }

        [Fact]
        public async Task LimitSettingIsCreatedAndDeleted()
        {
            var page = Render<LimitSettingsPage>();
            await Tick(page);
            Wait(page, () =>
            {
                Assert.Contains("Отправка в месяц", page.Markup);
                // A setting marked deleted is left out of the list.
                Assert.DoesNotContain("Старый недельный", page.Markup);
            });

            Wait(page, () => Click(page, "Новый"));
            // The new setting's fields are reached by their ids after the form opens.
            Wait(page, () => page.Find("#selName").Change("Отправка в сутки"));
            Wait(page, () => page.Find("#selAmount").Change("2500"));
            Wait(page, () => Click(page, "Сохранить"));
            Wait(page, () => Assert.Contains(Store.List<AccountLimitSetting>(), l => l.Name == "Отправка в сутки" && l.Amount == 2500));

            Wait(page, () => Click(page, "Удалить"));
            // Deleting keeps the record and sets Deleted on it, so Single still finds exactly one
            // setting of that name.
            Wait(page, () => Assert.True(Store.List<AccountLimitSetting>().Single(l => l.Name == "Отправка в сутки").Deleted));
        }

        [Fact]
        public void CredsGridEditsALogin()
        {
            var page = Render<CredsPage>();
            Wait(page, () => Assert.Contains("Bitcoin: кошелек", page.Markup));

            // The row is found by its text and its own Edit button pressed, so only that row
            // enters edit mode.
            Wait(page, () => page.FindAll("tr").First(r => r.TextContent.Contains("SEPA: банк")).QuerySelectorAll("button").First(b => b.TextContent == "Edit").Click());
            Wait(page, () => page.Find("input[value='sepa-bank']").Change("sepa-bank-2"));
            Wait(page, () => Click(page, "Save"));
            // The login of credentials 403 is changed on the server.
            Wait(page, () => Assert.Equal("sepa-bank-2", Store.Find<PaySysCreds>(403).Login));
        }

        [Fact]
        public void CredsGridShowsWhyARowWasNotSaved()
        {
            var page = Render<CredsPage>();
            Wait(page, () => Assert.Contains("Bitcoin: кошелек", page.Markup));

            // A new row without a name is refused; the form closes on Save, the next one shows why.
            Wait(page, () => Click(page, "New"));
            Wait(page, () => Click(page, "Save"));
            Wait(page, () => Click(page, "New"));
            Wait(page, () => Assert.Contains("Не указано наименование", page.Markup));
            // The count stays at three, so the row without a name was not stored.
            Assert.Equal(3, Store.List<PaySysCreds>().Count);
        }

        [Fact]
        public async Task AuthPhotoShowsPhotosAndAuthorizesOnPin()
        {
            var page = Render<AuthPhotoPage>(p => p.Add(x => x.id, "101"));
            // Tick loads the photos of 101 and the waiting accounts.
            await Tick(page);
            Wait(page, () =>
            {
                // Each photo's src is the API's image route followed by the stored file name.
                Assert.Contains("src=\"http://api.manager.localhost/api/support/image/410-1.svg\"", page.Markup);
                Assert.Contains("Т-Банк", page.Markup);
                // An account whose card bank could not be found shows a message instead of a bank
                // name.
                Assert.Contains("Банк карты не определен", page.Markup);
            });

            Wait(page, () => Click(page, "Авторизовать"));
            Wait(page, () => page.Find("#authAccount input[type=password]").Change("1234"));
            Wait(page, () => Click(page, "Подтвердить"));
            // With the right PIN the pay account is marked authorized on the server.
            Wait(page, () => Assert.True(Store.Find<PaySysAccount>(410).Authorized));
        }

        [Fact]
        public async Task PinIsCheckedByEveryActionThatTakesIt()
        {
            // Three actions that take a PIN are each called with the same wrong one.
            var creds = await Repository.RequestCreds(401, "0000");
            var adj = await Repository.CreateBalanceAdjustment("0000", new BalanceAdjustment { AccountID = 401, DeltaValue = 10 });
            var auth = await Repository.AccountAuthorize(new AccountPhotoView
            {
                Account = new PaySysAccount { ID = 410 },
                State = AccountAuthStates.StatusPhotoAuthorizedConfirmed,
                PIN = "0000"
            });

            Assert.Equal(401, creds.Code);
            Assert.Equal(401, adj.Code);
            Assert.Equal(401, auth.Code);
            // The count stays at three, so the refused adjustment was not stored.
            Assert.Equal(3, Store.List<BalanceAdjustment>().Count);
            // The refused authorization left account 410 unauthorized.
            Assert.False(Store.Find<PaySysAccount>(410).Authorized);

            // A refusal goes without a PIN and takes the account off the waiting list.
            var refused = await Repository.AccountAuthorize(new AccountPhotoView { Account = new PaySysAccount { ID = 411 }, State = AccountAuthStates.StatusAuthorizeRefused });
            Assert.True(refused.Success);
            // The refused account no longer appears among the waiting accounts of 101.
            Assert.DoesNotContain((await Repository.GetAuthPhotos(101)).Accounts, a => a.Account.ID == 411);
        }

        [Fact]
        public async Task RecordsAreCheckedBeforeTheyAreStored()
        {
            // No Record is given; the next call has a record but no currency.
            var noRecord = await Repository.CreateManagedAccount(new PaySysManagedAccount { Account = new PaySysAccount { PaySystemID = (PaySystemIds)10, CurrencyID = (CurrencyIds)2 } });
            var noCurrency = await Repository.CreateManagedAccount(new PaySysManagedAccount { Account = new PaySysAccount { Record = "1", PaySystemID = (PaySystemIds)10 } });
            // DeltaValue left at zero is refused, as is account 999, which does not exist.
            var noDelta = await Repository.CreateBalanceAdjustment("1234", new BalanceAdjustment { AccountID = 401 });
            var noAccount = await Repository.CreateBalanceAdjustment("1234", new BalanceAdjustment { AccountID = 999, DeltaValue = 1 });
            // A limit on setting 403 is refused by the server.
            var badLimit = await Repository.LimitCreateUpdate(new AccountLimit { AccountID = 401, SettingID = 403 });

            Assert.Equal(400, noRecord.Code);
            Assert.Equal(400, noCurrency.Code);
            Assert.Equal(400, noDelta.Code);
            Assert.Equal(400, noAccount.Code);
            Assert.Equal(400, badLimit.Code);
            // None of the refused managed accounts was stored; the count stays at four.
            Assert.Equal(4, Store.List<PaySysManagedAccount>().Count);
            // A missing adjustment comes back as null, while the missing client account comes back
            // with code 404.
            Assert.Null(await Repository.GetBalanceAdjustment(999));
            Assert.Equal(404, (await Repository.ClientAccountGet(999)).Code);
        }

        [Fact]
        public async Task ActualPriceComesFromTheCurrencyInfo()
        {
            // Currency 1 is priced at 1.
            Assert.Equal(1, (await Repository.GetActualCurrencyPrice((CurrencyIds)1)).Value.Sum);
            // Removing the currency's info from Store directly leaves the server with no price for
            // it, hence 404.
            Store.List<CurInfo>().RemoveAll(c => c.Currency?.ID == (CurrencyIds)2);
            Assert.Equal(404, (await Repository.GetActualCurrencyPrice((CurrencyIds)2)).Code);

            // A new info entry is added with Currency taken from Store, so the server finds
            // currency 2 again at 0.75.
            Store.List<CurInfo>().Add(new CurInfo { Currency = Store.Find<Currency>(2), Price = 0.75m });
            var price = await Repository.GetActualCurrencyPrice((CurrencyIds)2);
            Assert.Equal(0.75m, price.Value.Sum);
            // The price is given in currency 1.
            Assert.Equal((CurrencyIds)1, price.Value.CurrencyID);
        }

        [Fact]
        public async Task UploadedPhotoIsStoredAgainstTheWaitingAccount()
        {
            // The client sends its requests through the test server's handler, so no network is
            // used.
            var http = new HttpClient(Api.GetTestServer().CreateHandler()) { BaseAddress = new Uri("http://api.manager.localhost/") };
            MultipartFormDataContent Form()
            {
                // A new form is built for each post, so each request carries content of its own.
                var file = new ByteArrayContent(new byte[] { 137, 80, 78, 71 });
                file.Headers.ContentType = new MediaTypeHeaderValue("image/png");
                return new MultipartFormDataContent { { file, "file", "card.png" } };
            }

            // Account 410 is waiting under 101, so the upload is stored and its file name
            // returned.
            var answer = await http.PostAsync("api/support/uploadphoto/410?exchange=101", Form());
            // Account 401 is not waiting, so this upload is answered with 404.
            var notWaiting = await http.PostAsync("api/support/uploadphoto/401?exchange=101", Form());

            var name = Json.Read<templates.Result<string>>(await answer.Content.ReadAsStringAsync()).Value;
            Assert.Contains(name, (await Repository.GetAuthPhotos(101)).Accounts.Single(a => a.Account.ID == 410).Images);
            // The image route returns exactly the uploaded bytes.
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, await http.GetByteArrayAsync("api/support/image/" + name));
            Assert.Equal(404, Json.Read<templates.Result<string>>(await notWaiting.Content.ReadAsStringAsync()).Code);
        }

        [Fact]
        public async Task TagsEditLinksAndUnlinksTagsOfTheAccount()
        {
            var account = await Repository.GetManagedAccount(401);
            var edit = Render<TagsEdit>(p => p.Add(x => x.Linked, account));
            // Open loads the tags of the account kind; three checkboxes are listed at first.
            await edit.InvokeAsync(() => edit.Instance.Open());
            Wait(edit, () => Assert.Equal(3, edit.FindAll("li input[type=checkbox]").Count));

            Wait(edit, () => edit.FindAll("li").First(l => l.TextContent.Contains("Новый счет")).QuerySelector("input").Click());
            // Ticking a box stores a link of tag 402 to the account; LinkId holds the account ID
            // as text.
            Wait(edit, () => Assert.Contains(Store.List<TagObject>(), l => l.TagID == 402 && l.LinkId == "401"));

            Wait(edit, () => edit.FindAll("li").First(l => l.TextContent.Contains("Основной счет")).QuerySelector("input").Click());
            // Unticking the linked tag removes the link record with ID 401.
            Wait(edit, () => Assert.Null(Store.Find<TagObject>(401)));

            Wait(edit, () => Click(edit, "Создать"));
            Wait(edit, () => edit.Find("textarea[placeholder='Краткая надпись']").Change("OUT"));
            Wait(edit, () => Click(edit, "Сохранить"));
            // A tag created here gets the account kind, as the editor is bound to an account.
            Wait(edit, () => Assert.Contains(Store.List<Tag>(), t => t.ShortContent == "OUT" && t.Type == ObjectLinkTypes.Account));
        }

        [Fact]
        public async Task TagsEditShowsItsLinksWhenOpenedAgain()
        {
            var account = await Repository.GetManagedAccount(401);
            var edit = Render<TagsEdit>(p => p.Add(x => x.Linked, account));
            await edit.InvokeAsync(() => edit.Instance.Open());
            // Finds the checkbox of the list item whose text contains the given words.
            IElement box(string text) => edit.FindAll("li").First(l => l.TextContent.Contains(text)).QuerySelector("input");
            Wait(edit, () => Assert.Equal(3, edit.FindAll("li input[type=checkbox]").Count));

            Wait(edit, () => box("Новый счет").Click());
            Wait(edit, () => Assert.Contains(Store.List<TagObject>(), l => l.TagID == 402 && l.LinkId == "401"));
            Wait(edit, () => box("Основной счет").Click());
            Wait(edit, () => Assert.Null(Store.Find<TagObject>(401)));

            await edit.InvokeAsync(() => edit.Instance.Close());
            // Closing and opening again reloads the links, so the boxes must show what the server
            // now keeps.
            await edit.InvokeAsync(() => edit.Instance.Open());
            Wait(edit, () =>
            {
                Assert.True(box("Новый счет").HasAttribute("checked"));
                Assert.False(box("Основной счет").HasAttribute("checked"));
            });

            // Unticked again: the link goes, none is added.
            Wait(edit, () => box("Новый счет").Click());
            // No link to the account remains at all, so unticking did not add one.
            Wait(edit, () => Assert.DoesNotContain(Store.List<TagObject>(), l => l.LinkId == "401"));
        }

        [Fact]
        public async Task TagsEditSavesANewTagOnce()
        {
            var account = await Repository.GetManagedAccount(401);
            var edit = Render<TagsEdit>(p => p.Add(x => x.Linked, account));
            await edit.InvokeAsync(() => edit.Instance.Open());
            Wait(edit, () => Assert.Equal(3, edit.FindAll("li input[type=checkbox]").Count));

            Wait(edit, () => Click(edit, "Создать"));
            Wait(edit, () => edit.Find("textarea[placeholder='Краткая надпись']").Change("OUT"));
            Wait(edit, () => Click(edit, "Сохранить"));
            // The new tag appears in the list at once, as a fourth checkbox.
            Wait(edit, () => Assert.Equal(4, edit.FindAll("li input[type=checkbox]").Count));

            // Its full text added and saved again: the same tag changes.
            Wait(edit, () => edit.Find("textarea[placeholder='Полная надпись']").Change("Выплаты"));
            Wait(edit, () => Click(edit, "Сохранить"));
            Wait(edit, () => Assert.Contains(Store.List<Tag>(), t => t.ShortContent == "OUT" && t.Content == "Выплаты"));
            // Saving twice changed one tag; exactly one tag has that short text.
            Assert.Single(Store.List<Tag>(), t => t.ShortContent == "OUT");
        }
    }
}
