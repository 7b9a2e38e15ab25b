/*
 * Drives the finance pages of the manager client through bUnit and checks both the rendered markup
 * and what ends up in Store, using the repository, storage and services inherited from PageTest.
 * Pages load asynchronously, so each test waits with WaitForAssertion up to the shared limit
 * before it asserts. Clicks and changes go through helpers that find the element and act on it
 * inside one InvokeAsync, so a render in between cannot leave them holding a replaced node. The
 * answer helper registers a DispatchProxy over the real repository that returns canned results for
 * chosen methods, and it must run before the first Render because it adds a scoped registration.
 * Reflection reaches private refresh methods and private properties that timers or page state
 * would otherwise hide.
 */
using System.Reflection;
using Bunit;
using manager.client.Pages;
using manager.client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using shared;

namespace manager.tests
{
    public class FinanceTests : PageTest
    {
        /// <summary>
        /// Upper bound for every WaitForAssertion in this class and for the SpinUntil in select; a
        /// condition not met within it fails the test.
        /// </summary>
        static readonly TimeSpan wait = TimeSpan.FromSeconds(15);

        /// <summary>
        /// Finds and uses an element in one step on the renderer's dispatcher, so a re-render by a
        /// load in between cannot leave a stale handler.
        /// </summary>
        static Task click<T>(IRenderedComponent<T> cut, string selector, string text) where T : IComponent
        {
            // A list that a load is still drawing is waited for first.
            cut.WaitForAssertion(() => Assert.Contains(cut.FindAll(selector), e => e.TextContent.Contains(text)), wait);
            // The wait above only proves a match exists; the lookup is repeated inside InvokeAsync
            // because the node it saw may already have been replaced by a later render.
            return cut.InvokeAsync(() =>
            {
                // An exact trimmed match wins over a substring match, so text "Создать" picks the
                // button reading exactly that before "Создать выплату". Empty text matches only an
                // element whose trimmed text is empty, otherwise Contains("") takes the first
                // element, which is how the group-cell and modal-footer clicks pick the first one.
                // If nothing matches, First throws and the test fails.
                var all = cut.FindAll(selector);
                (all.FirstOrDefault(e => e.TextContent.Trim() == text) ?? all.First(e => e.TextContent.Contains(text))).Click();
            });
        }

        /// <summary>
        /// Unlike click, this does not wait, so the element must already be drawn. A null text
        /// takes the first element of the selector; otherwise the first one whose text contains it.
        /// First throws if there is none.
        /// </summary>
        static Task change<T>(IRenderedComponent<T> cut, string selector, string text, string value) where T : IComponent =>
            cut.InvokeAsync(() => cut.FindAll(selector).First(e => text == null || e.TextContent.Contains(text)).Change(value));

        /// <summary>What a page's refresh timer calls, run on the renderer's dispatcher.</summary>
        static Task tick<T>(IRenderedComponent<T> cut, string method) where T : IComponent =>
            cut.InvokeAsync(() => (Task)typeof(T).GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(cut.Instance, null));

        /// <summary>
        /// Clicks a row of the cost balance list. The table hands the row to the list on a task of
        /// its own, whose re-render only the browser's single thread allows; here the page is told
        /// again on the renderer's dispatcher once the list holds the row.
        /// </summary>
        static async Task select(IRenderedComponent<CostBalancesPage> page, string operation)
        {
            // The list instance is taken before the click so that the spin below watches the same
            // component the table hands the row to.
            var list = page.FindComponent<CostBalanceList>().Instance;
            await click(page, "tr.report-line", operation);
            // Selected is formatted like the row's own text, so OperationType Cost with
            // OperationId 601 gives "[Cost:601]" and the spin ends only once the list holds the
            // clicked row. SpinUntil returns false after the limit, and Assert.True then fails the
            // test.
            Assert.True(SpinWait.SpinUntil(() => $"[{list.Selected?.OperationType}:{list.Selected?.OperationId}]" == operation, wait));
            // The list's current Selected object is passed back to SelectedLine so that the page's
            // handler runs and re-renders on the dispatcher.
            await page.InvokeAsync(() => list.SelectedLine(list.Selected));
        }

        /// <summary>
        /// Single throws if the repository returns no report of the type or more than one, so each
        /// type must appear exactly once among GetReports.
        /// </summary>
        async Task<Report> report(ReportType type) => (await Repository.GetReports()).Single(r => r.Type == type);

        /// <summary>
        /// The program's repository, with the calls the test answers itself (answer gives non-null)
        /// for what the stand-in never sends; every other call goes to the stand-in.
        /// </summary>
        public class Answering : DispatchProxy
        {
            /// <summary>
            /// Receives every call that Answer leaves alone. It is set right after
            /// DispatchProxy.Create, before any call can reach the proxy.
            /// </summary>
            internal IManagerRepository Inner;
            /// <summary>
            /// Consulted on every call with the method being called. A non-null result is returned
            /// as is, so for an async method it must already be the Task.
            /// </summary>
            internal Func<MethodInfo, object> Answer;

            /// <summary>
            /// A method whose answer would itself be null cannot be answered this way, since null
            /// means forward. An exception from the forwarded MethodInfo.Invoke reaches the caller
            /// wrapped in TargetInvocationException.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args) => Answer(method) ?? method.Invoke(Inner, args);
        }

        /// <summary>Puts the answering repository in place; call before anything is rendered.</summary>
        void answer(Func<MethodInfo, object> answer) =>
            Services.AddScoped<IManagerRepository>(s =>
            {
                // DispatchProxy.Create returns an instance of a generated type that derives from
                // Answering and implements IManagerRepository, which is why the casts through
                // object below succeed.
                var repository = DispatchProxy.Create<IManagerRepository, Answering>();
                ((Answering)(object)repository).Inner = ActivatorUtilities.CreateInstance<ManagerRepository>(s);
                ((Answering)(object)repository).Answer = answer;
                return repository;
            });

        /// <summary>The invest report up to 13.12.2026, drawn with its periods.</summary>
        async Task<IRenderedComponent<ReportInvestPage>> investReport()
        {
            var invest = await report(ReportType.invest);
            // The second parameter is addressed by position and given an ISO date string; if the
            // report's parameter order changed, another parameter would be set.
            invest.Parameters[1].StringValue = "2026-12-13";
            // Storage.Report is set before rendering because the report pages draw the report held
            // there, as the check-box test also relies on.
            Storage.Report = invest;
            await Storage.UpdateSettings();
            var page = Render<ReportInvestPage>();
            // "12.12.26" is a period label in short date form; until it shows, the report's load
            // has not finished.
            page.WaitForAssertion(() => Assert.Contains("12.12.26", page.Markup), wait);
            return page;
        }

        [Fact]
        public async Task ReportsPageHandsTheChosenReportToItsPage()
        {
            var page = Render<ReportsPage>();
            // The reports list is loaded before the row can be clicked; the wait is on one of the
            // seeded report names.
            page.WaitForAssertion(() => Assert.Contains("Зарплаты по дням", page.Markup), wait);

            // Choosing a row opens the report's parameters, whose column-count field is checked
            // next, before the generate button is pressed.
            await click(page, "tr[role=row]", "Инвестиционный отчет");
            Assert.Contains("Столбцов", page.Markup);
            await click(page, "button", "Сформировать");

            // The list hands a report over by writing Storage.Report and navigating; bUnit's fake
            // NavigationManager records the target in Uri.
            Assert.Equal(ReportType.invest, Storage.Report.Type);
            Assert.EndsWith("/reportinvest", Services.GetRequiredService<NavigationManager>().Uri);
        }

        [Fact]
        public async Task InvestReportShowsPeriodsAndOpensTheirDetails()
        {
            var page = await investReport();
            Assert.Contains("Рентабельность", page.Markup);
            // 12.12: salaries 150 + 120, other expenses 25 (SMS).
            Assert.Contains("270.00", page.Markup);

            // Sums are drawn as bracketed links; the other-expenses sum of 12.12 opens a detail
            // modal whose title names that day.
            await click(page, "a", "[25.00]");
            page.WaitForAssertion(() => Assert.Contains("SMS-рассылка", page.Markup), wait);
            Assert.Contains("Прочие расходы 12.12.2026", page.Markup);

            // Weekly grouping, oldest first: the week of 07.12 holds the ref visits 08.12-13.12.
            await click(page, "label", "Неделя");
            await click(page, "label", "1.2.3");
            await click(page, "button", "Обновить");
            // 07.12.2026 is a Monday, so the label spans that Monday to Sunday 13.12.
            page.WaitForAssertion(() => Assert.Contains("07.12 - 13.12.26", page.Markup), wait);
            // The bracketed [7] link of that week opens its detail, which lists the referral
            // names.
            await click(page, "a", "[7]");
            page.WaitForAssertion(() => Assert.Contains("forum-x", page.Markup), wait);
        }

        [Fact]
        public async Task ReferralExchangesWithoutVisitsAreListed()
        {
            // Exchanges of a referral whose visits fall in an earlier period.
            answer(m => m.Name != nameof(IManagerRepository.OnRefSuccessDetails) ? null : Task.FromResult(new templates.Result<List<OnRefDetailLine>>
            {
                Value = new List<OnRefDetailLine> { new OnRefDetailLine { RefName = "blog-beta", Count = 1, Sum = 2500m, OnRefCount = 0 } },
                Description = "12.12.2026"
            }));
            await Storage.UpdateSettings();
            // Only the details component is rendered, and Open is called directly with the detail
            // path and the link text instead of through a report page.
            var details = Render<InvestReportDetails>();
            await details.InvokeAsync(() => details.Instance.Open("/onrefsuccessperiod/2026-12-12", "[1]"));
            details.WaitForAssertion(() => Assert.Contains("blog-beta", details.Markup), wait);
            // The answered line has OnRefCount 0 and Count 1, and its share is expected to show as
            // 100.00 %.
            Assert.Contains("100.00 %", details.Markup);
        }

        [Fact]
        public async Task InvestReportDetailsCloseOnEscapeAndAClickOutside()
        {
            var page = await investReport();

            await click(page, "a", "[25.00]");
            page.WaitForAssertion(() => Assert.Contains("SMS-рассылка", page.Markup), wait);
            // The Escape key event goes to the modal element itself, whose key handler closes the
            // dialog.
            await page.InvokeAsync(() => page.Find(".modal.d-block").KeyDown(new KeyboardEventArgs { Key = "Escape" }));
            // Checked without waiting: the close happened within the same dispatcher call.
            Assert.Empty(page.FindAll(".modal.d-block"));

            // Closed, it opens again, and a click on the backdrop closes it.
            await click(page, "a", "[25.00]");
            page.WaitForAssertion(() => Assert.Contains("SMS-рассылка", page.Markup), wait);
            // A click on the .modal.d-block element lands on the backdrop, not on the dialog
            // inside it.
            await page.InvokeAsync(() => page.Find(".modal.d-block").Click());
            Assert.Empty(page.FindAll(".modal.d-block"));
        }

        [Fact]
        public void CheckBoxCellsAreTickedOnlyForTrue()
        {
            // Captured by the answer lambda, which builds a new report on each GenerateReport
            // call, so changing it between renders changes the layout the page gets.
            var sideways = false;
            // Builds a two-cell row, the account name and the flag text.
            ReportRow row(string name, string flag) => new ReportRow { Cells = new List<ReportCell> { new ReportCell { Text = name }, new ReportCell { Text = flag } } };
            answer(m => m.Name != nameof(IManagerRepository.GenerateReport) ? null : Task.FromResult(new templates.Result<Report>
            {
                Value = new Report
                {
                    Type = ReportType.costs, Name = "Флаги", Transponsed = sideways,
                    Cols = new List<ReportColumn> { new ReportColumn { Title = "Счет", Type = ReportColumnType.STRING }, new ReportColumn { Title = "Закрыт", Type = ReportColumnType.CHECK_BOX } },
                    Rows = new List<ReportRow> { row("A", "True"), row("B", "False"), row("C", "0"), row("D", "1") }
                }
            }));
            // Only the type and name are set; the columns and rows come back from the answered
            // GenerateReport.
            Storage.Report = new Report { Type = ReportType.costs, Name = "Флаги" };
            void ticked<T>() where T : IComponent
            {
                var page = Render<T>();
                // Expected ticks for A "True", B "False", C "0", D "1" are true, false, false,
                // true: both "True" and "1" count as checked, "False" and "0" do not.
                page.WaitForAssertion(() => Assert.Equal(new[] { true, false, false, true }, page.FindAll("input[type=checkbox]").Select(c => c.HasAttribute("checked"))), wait);
            }

            ticked<ReportPage>();
            // Set before the second render, so that render's GenerateReport call returns
            // Transponsed true.
            sideways = true;
            ticked<ReportPage>();
            // The invest page always lays rows out sideways.
            ticked<ReportInvestPage>();
        }

        [Fact]
        public async Task SalaryReportLinksDaysAndCostReportGroupsOwners()
        {
            Storage.Report = await report(ReportType.salaries);
            var page = Render<ReportPage>();
            page.WaitForAssertion(() => Assert.Contains("Итого", page.Markup), wait);
            // Each day of the salary report links to the day-salary page by its ISO date.
            Assert.Contains("href='/daysalary/2026-12-12'", page.Markup);
            Assert.Contains("420.00", page.Markup);

            var costs = await report(ReportType.costs);
            // Marking the first parameter set with value 1 groups the cost report by owner, so
            // detail rows such as [Dividend:601] and employee names stay hidden until a group is
            // opened.
            costs.Parameters[0].Setted = true;
            costs.Parameters[0].IntValue = 1;
            Storage.Report = costs;
            var grouped = Render<ReportPage>();
            grouped.WaitForAssertion(() => Assert.Contains("Manager", grouped.Markup), wait);
            Assert.DoesNotContain("[Dividend:601]", grouped.Markup);
            Assert.DoesNotContain("Ольга", grouped.Markup);
            // A group row opens the rows under it.
            await click(grouped, "td.report-group", "");
            Assert.Contains("[Dividend:601]", grouped.Markup);
            Assert.Contains("-25.00", grouped.Markup);
        }

        [Fact]
        public async Task CostBalancesShowCalculationAndDeleteIt()
        {
            await Storage.UpdateSettings();
            var page = Render<CostBalancesPage>();
            var list = page.FindComponent<CostBalanceList>();
            // Refresh is called directly on the dispatcher rather than waiting for the list's own
            // timer.
            await list.InvokeAsync(() => list.Instance.Refresh());
            page.WaitForAssertion(() => Assert.Contains("[Cost:601]", page.Markup), wait);

            // select both clicks the row and repeats the hand-over to the page, after which the
            // calculation's detail loads.
            await select(page, "[Cost:601]");
            page.WaitForAssertion(() => Assert.Contains("[Обмен:103]", page.Markup), wait);
            Assert.Contains("Расчет прибыли 601", page.Markup);
            Assert.Contains("[Коррекция:401]", page.Markup);

            // The line's popup lists the incomes it was taken from.
            await click(page, "#CostLineTable a", "[602]");
            page.WaitForAssertion(() => Assert.Contains("Входы строки", page.Markup), wait);

            var info = page.FindComponent<CostInfo>();
            // Delete asks for confirmation, and the first button of the modal footer is the one
            // that confirms it.
            await click(info, "button", "Удалить");
            await click(info, ".modal-footer button", "");
            // The delete is finished once no Cost balance line for operation 601 remains in Store.
            page.WaitForAssertion(() => Assert.DoesNotContain(Store.List<CostBalance>().ToArray(), b => b.OperationType == ObjectLinkTypes.Cost && b.OperationId == 601), wait);
            Assert.Null(Store.Find<CostCalculation>(601));
            // The owner's later balances are recounted without it.
            Assert.Equal(-1525m, Store.List<CostBalance>().Where(b => b.OwnerID == 1).OrderBy(b => b.Stamp).Last().BalanceValue);
        }

        [Fact]
        public async Task DividendIsShownAndDeleted()
        {
            await Storage.UpdateSettings();
            var page = Render<CostBalancesPage>();
            var list = page.FindComponent<CostBalanceList>();
            await list.InvokeAsync(() => list.Instance.Refresh());
            page.WaitForAssertion(() => Assert.Contains("[Dividend:601]", page.Markup), wait);

            await select(page, "[Dividend:601]");
            page.WaitForAssertion(() => Assert.Contains("Дивиденды за ноябрь", page.Markup), wait);
            Assert.Contains("Партнер Мария", page.Markup);

            // DividendInfo appears once the dividend line is selected, and its buttons are
            // searched within it only.
            var info = page.FindComponent<DividendInfo>();
            await click(info, "button", "Удалить");
            // The first footer button confirms, as in the cost deletion.
            await click(info, ".modal-footer button", "");
            page.WaitForAssertion(() => Assert.DoesNotContain(Store.List<CostBalance>().ToArray(), b => b.OperationType == ObjectLinkTypes.Dividend && b.OperationId == 601), wait);
            Assert.Null(Store.Find<AccrualDividend>(601));
        }

        [Fact]
        public async Task CreatePopupMakesCalculationAndPayoutOrSaysWhyNot()
        {
            await Storage.UpdateSettings();
            var list = Render<CostBalanceList>();
            // The create popup lives inside the list, so the list is rendered alone here.
            await click(list, "button", "Создать");
            list.WaitForAssertion(() => Assert.Contains("Создание документа", list.Markup), wait);

            // No owner chosen.
            await click(list, "button", "Расчет прибыли");
            list.WaitForAssertion(() => Assert.Contains("Ошибка создания: Не выбран владелец счетов", list.Markup), wait);

            // The owner select is chosen by its option value 1; null text takes the first element
            // matching the id.
            await change(list, "#createCostOwner", null, "1");
            await click(list, "button", "Расчет прибыли");
            list.WaitForAssertion(() => Assert.DoesNotContain("Создание документа", list.Markup), wait);
            // IDs up to 602 belong to the seeded calculations, so the only larger one is the
            // calculation just made.
            var cost = Store.List<CostCalculation>().Single(c => c.ID > 602);
            // The operations since the owner's last calculation (01.12): lines 605-610.
            Assert.Equal(6, cost.Count);
            // The balance line of the new calculation is 25 below its profit: 810 - 25 = 785.
            Assert.Equal(810m, cost.Profit);
            Assert.Equal(785m, Store.List<CostBalance>().Single(b => b.OperationType == ObjectLinkTypes.Cost && b.OperationId == cost.ID).BalanceValue);

            await click(list, "button", "Создать");
            list.WaitForAssertion(() => Assert.Contains("Создание документа", list.Markup), wait);
            // The select is found by one of its options and set to setting 604, which the next
            // step refuses as inactive.
            await change(list, "select", "Хостинг", "604");
            await click(list, "button", "Создать выплату");
            list.WaitForAssertion(() => Assert.Contains("Настройка выплаты не активна", list.Markup), wait);

            // Salaries may take the balance below zero; a fixed line pays its own sum.
            await change(list, "select", "Хостинг", "602");
            await click(list, "button", "Создать выплату");
            list.WaitForAssertion(() => Assert.DoesNotContain("Создание документа", list.Markup), wait);
            // IDs up to 608 belong to seeded accruals, so the larger one is the new payout.
            var accrual = Store.List<AccrualDividend>().Single(a => a.ID > 608);
            Assert.Equal(new[] { 150m }, accrual.Lines.Select(l => l.Sum));
            // 785 - 150 = 635: the payout's single line is taken from the balance left by the new
            // calculation.
            Assert.Equal(635m, Store.List<CostBalance>().Single(b => b.OperationType == ObjectLinkTypes.Dividend && b.OperationId == accrual.ID).BalanceValue);
        }

        [Fact]
        public async Task PayoutSettingsAreEditedSavedAndDeleted()
        {
            await Storage.UpdateSettings();
            var cut = Render<DividendSettings>();
            // The list is filled by running its private refresh once instead of waiting for the
            // timer.
            await tick(cut, "refresh");
            // open waits until the selected setting has been replaced by its full copy, so the
            // editor below shows its lines.
            await open(cut, "Зарплата операторов");
            cut.WaitForAssertion(() => Assert.Contains("Ольга (оператор)", cut.Find(".card-body").TextContent), wait);

            await change(cut, "input[placeholder=Наименование]", null, "Зарплата за смену");
            await click(cut, "button", "Сохранить");
            // 602 is the setting opened above; the wait ends when Store holds the new name.
            cut.WaitForAssertion(() => Assert.Equal("Зарплата за смену", Store.Find<AccrualDividendSetting>(602).Name), wait);

            // A setting with accruals stays.
            await click(cut, "button", "Удалить");
            await click(cut, ".modal-footer button", "");
            cut.WaitForAssertion(() => Assert.Contains("По настройке есть начисления", cut.Markup), wait);
            // The refused delete leaves the record in Store as well as showing the reason.
            Assert.NotNull(Store.Find<AccrualDividendSetting>(602));

            // A new one needs a name; its line takes a receiver of the recipient role.
            await click(cut, "button", "Создать");
            await click(cut, "button", "Сохранить");
            // Saving a new setting without a name is refused with the message checked here.
            cut.WaitForAssertion(() => Assert.Contains("Не задано наименование", cut.Markup), wait);
            await change(cut, "input[placeholder=Наименование]", null, "Бонус партнерам");
            // The owner is set to 2 before any line is added, and the saved setting keeps it.
            await change(cut, ".card-body select", null, "2");
            await click(cut, "button", "Добавить строку");
            // The receiver options are read before one is chosen, so a receiver outside the
            // recipient role must not be offered at all.
            Assert.DoesNotContain("Блог Бета", cut.FindAll(".card-body select").Single(s => s.TextContent.Contains("Партнер Мария")).TextContent);
            await change(cut, ".card-body select", "Партнер Мария", "602");
            await click(cut, "button", "Сохранить");
            cut.WaitForAssertion(() => Assert.Contains(Store.List<AccrualDividendSetting>(), s => s.Name == "Бонус партнерам"), wait);
            var saved = Store.List<AccrualDividendSetting>().Single(s => s.Name == "Бонус партнерам");
            Assert.Equal(2, saved.OwnerID);
            Assert.Equal("Партнер Мария", saved.Lines.Single().Receiver.Name);
            // No currency is picked in the form, yet the saved line is expected to hold currency
            // 2.
            Assert.Equal((CurrencyIds)2, saved.Lines.Single().CurrencyID);

            await click(cut, "button", "Удалить");
            await click(cut, ".modal-footer button", "");
            cut.WaitForAssertion(() => Assert.Null(Store.Find<AccrualDividendSetting>(saved.ID)), wait);
        }

        /// <summary>
        /// The line editor is recognised by its Значение label; false means no line is open in it.
        /// </summary>
        static bool lineEditorShown(IRenderedComponent<DividendSettings> cut) => cut.FindAll("label").Any(l => l.TextContent == "Значение");

        /// <summary>Opens a setting of the list and waits until its full copy has replaced the list's.</summary>
        static async Task open(IRenderedComponent<DividendSettings> cut, string name)
        {
            // selected is a private instance property and holds the object the page is editing.
            var selected = typeof(DividendSettings).GetProperty("selected", BindingFlags.Instance | BindingFlags.NonPublic);
            object item = null;
            cut.WaitForAssertion(() => Assert.Contains(cut.FindAll("tr[role=row]"), r => r.TextContent.Contains(name)), wait);
            await cut.InvokeAsync(() =>
            {
                cut.FindAll("tr[role=row]").First(r => r.TextContent.Contains(name)).Click();
                // Read in the same dispatcher call as the click, so this is the list's own copy,
                // before the full load replaces it.
                item = selected.GetValue(cut.Instance);
            });
            // NotSame passes once selected points at another object, the fully loaded copy; a load
            // that kept the same instance would time out here.
            cut.WaitForAssertion(() => Assert.NotSame(item, selected.GetValue(cut.Instance)), wait);
        }

        [Fact]
        public async Task PayoutLineEditorFollowsDeleteAndSave()
        {
            await Storage.UpdateSettings();
            var cut = Render<DividendSettings>();
            await tick(cut, "refresh");
            await open(cut, "Дивиденды инвесторам");
            Assert.Contains("Инвестор Алексей", cut.Find(".card-body tbody").TextContent);

            // The delete icon removes its line and opens no line in the editor.
            await cut.InvokeAsync(() => cut.FindAll(".card-body tbody tr").First(r => r.TextContent.Contains("Инвестор Алексей")).QuerySelector("span.oi-circle-x").Click());
            Assert.DoesNotContain("Инвестор Алексей", cut.Find(".card-body tbody").TextContent);
            Assert.False(lineEditorShown(cut));
            // Nor does it leave the removed line in the editor when that line was open.
            await click(cut, ".card-body tbody tr", "Партнер Мария");
            Assert.True(lineEditorShown(cut));
            // The first delete icon left in the table belongs to the open line of Партнер Мария.
            await cut.InvokeAsync(() => cut.Find(".card-body tbody span.oi-circle-x").Click());
            Assert.False(lineEditorShown(cut));

            // A save replaces the setting: the line open before it belongs to the old copy.
            await open(cut, "Зарплата операторов");
            await click(cut, ".card-body tbody tr", "Ольга (оператор)");
            await click(cut, "button", "Сохранить");
            // After a save the page holds a new copy of the setting, so the line opened before it
            // must no longer be shown.
            cut.WaitForAssertion(() => Assert.False(lineEditorShown(cut)), wait);
            await click(cut, ".card-body tbody tr", "Ольга (оператор)");
            // The value field is the number input with an empty placeholder, which tells it apart
            // from other number inputs on the card.
            await change(cut, ".card-body input[type=number][placeholder=\"\"]", null, "160");
            await click(cut, "button", "Сохранить");
            // The new value reaches Store only if the line edited belongs to the saved copy.
            cut.WaitForAssertion(() => Assert.Equal(160m, Store.Find<AccrualDividendSetting>(602).Lines.Single().Value), wait);
        }

        [Fact]
        public async Task PayoutLineIsAddedOnlyOnceTheLinesHaveLoaded()
        {
            // The lines of a setting have not come yet.
            Store.Find<AccrualDividendSetting>(605).Lines = null;
            await Storage.UpdateSettings();
            var cut = Render<DividendSettings>();
            await tick(cut, "refresh");
            await click(cut, "tr[role=row]", "Премия (черновик)");
            // The ID shown on the card confirms setting 605 is open.
            cut.WaitForAssertion(() => Assert.Contains("ID 605", cut.Markup), wait);

            // Single fails if the button text occurs more than once; the disabled attribute means
            // no line can be added until the lines arrive.
            var add = cut.FindAll("button").Single(b => b.TextContent == "Добавить строку");
            Assert.True(add.HasAttribute("disabled"));
        }

        [Fact]
        public void MoneyInputRoundsToTheCurrencyAndHandsTheSumToItsParent()
        {
            var usd = new Currency { ID = (CurrencyIds)2, PayRoundDecimal = 2 };
            var input = Render<MoneyInput>(p => p.Add(x => x.Currency, usd).Add(x => x.Sum, 0m));
            input.Find("input").Change("12.345");
            // 12.345 with PayRoundDecimal 2 becomes 12.34, so the input does not round half away
            // from zero, which would give 12.35.
            Assert.Equal(12.34m, input.Instance.Sum);

            decimal handed = 0;
            // Bind gives the start value 5 and a callback; the typed sum reaches the parent only
            // through that callback.
            var bound = Render<MoneyInput>(p => p.Add(x => x.Currency, usd).Bind(x => x.Sum, 5m, value => handed = value));
            bound.Find("input").Change("7.5");
            Assert.Equal(7.5m, handed);
        }

        [Fact]
        public async Task DaySalariesAndExpensesListTheirPeriod()
        {
            await Storage.UpdateSettings();
            // date is the day in ISO form, and only that day's shifts and expenses are listed.
            var day = Render<DaySalariesPage>(p => p.Add(x => x.date, "2026-12-12"));
            day.WaitForAssertion(() => Assert.Contains("Ночная смена 12.12", day.Markup), wait);
            Assert.Contains("Расходы за сутки 2026-12-12", day.Markup);
            Assert.DoesNotContain("Смена 11.12", day.Markup);

            // dates holds the start and end days joined by an underscore.
            var expenses = Render<DayExpenses>(p => p.Add(x => x.dates, "2026-12-01_2026-12-10"));
            expenses.WaitForAssertion(() => Assert.Contains("Прочие расходы 01.12.2026 - 10.12.2026", expenses.Markup), wait);
            Assert.Contains("Дивиденды инвесторам - Дивиденды за ноябрь", expenses.Markup);
            Assert.Contains("Хостинг и связь - Хостинг за декабрь", expenses.Markup);
            // The 12.12 SMS expense lies outside 01.12-10.12, and salary shifts are not listed
            // among expenses.
            Assert.DoesNotContain("SMS-рассылка", expenses.Markup);
            Assert.DoesNotContain("Смена", expenses.Markup);
        }

        [Fact]
        public async Task DetailListsRefuseABadPeriodAndCountByReferral()
        {
            // Periods that do not parse are refused with 400, both a month-year text and a range
            // with an unreadable end.
            Assert.Equal(400, (await Repository.DayExpenses("12-2026")).Code);
            Assert.Equal(400, (await Repository.DaySalaries("2026-12-01_x")).Code);

            var visits = await Repository.OnRefDetails("2026-12-01_2026-12-13");
            Assert.Equal(5, visits.Value.Single(l => l.RefName == "blog-beta").Count);
            var done = await Repository.OnRefSuccessDetails("2026-12-01_2026-12-13");
            var beta = done.Value.Single(l => l.RefName == "blog-beta");
            // The tuple compares count, sum and visit count in one assertion.
            Assert.Equal((2, 4200m, 5), (beta.Count, beta.Sum, beta.OnRefCount));
            var created = await Repository.OnRefCreatedDetails("2026-12-09");
            Assert.Equal("partner-maria", created.Value.Single().RefName);

            var referrals = await Repository.ReferralDetails("2026-12-01_2026-12-13");
            // Raw is parsed with the invariant culture so a dot is read as the decimal point
            // whatever the machine's culture.
            Assert.Equal(55m, decimal.Parse(referrals.Raw.ToString(), System.Globalization.CultureInfo.InvariantCulture));
        }

        [Fact]
        public async Task CalculationLinesComeInPortionsAndMissingRecordsAreRefused()
        {
            var first = await Repository.GetCostCalculation(601, null, 2);
            // With the third argument 2, only two lines come back while Count still reports all 4.
            Assert.Equal((4, 2), (first.Count, first.Lines.Count()));
            var rest = await Repository.GetCostCalculation(601, first.Lines.Last().Stamp);
            Assert.Equal(new[] { 603, 604 }, rest.Lines.Select(l => l.ID));

            Assert.Null(await Repository.GetDividend(699));
            Assert.Equal(404, (await Repository.DividendDelete(699)).Code);
            Assert.Equal(404, (await Repository.CostDelete(699)).Code);
            // Setting 0 matches nothing and is refused with 404.
            Assert.Equal(404, (await Repository.DividendCreate(0)).Code);
            // Dividends may not take the owner's balance below zero.
            Assert.Contains("Недостаточно средств", (await Repository.DividendCreate(601)).Description);
            // A report type value with no matching report is refused with 404.
            Assert.Equal(404, (await Repository.GenerateReport(new Report { Type = (ReportType)9 })).Code);
        }
    }
}
