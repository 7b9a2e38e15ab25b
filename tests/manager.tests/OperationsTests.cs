/*
 * Checks the operation pages of the manager client, settings, robots, SMS, notifications, log,
 * info pages, work shifts and the test page, and several repository calls made directly. Pages
 * that poll on timers are handled by Until, which re-renders and retries a check, and by Click,
 * which finds an element and clicks it in one dispatcher call. Results are read both from the
 * markup and from Store after a page saves.
 */
using AngleSharp.Dom;
using api;
using Bunit;
using manager.client.Pages;
using manager.client.Shared;
using shared;

namespace manager.tests
{
    public class OperationsTests : PageTest
    {
        /// <summary>
        /// Limit for Until and for every WaitForAssertion in this class.
        /// </summary>
        static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        /// <summary>Pages that poll on a timer load in the background; this renders them again until the check holds.</summary>
        static void Until<T>(IRenderedComponent<T> page, Action check) where T : Microsoft.AspNetCore.Components.IComponent
        {
            // waited grows by 200 ms per pass; once it reaches Timeout the catch filter is false
            // and the failed assertion escapes, failing the test.
            for (var waited = TimeSpan.Zero; ; waited += TimeSpan.FromMilliseconds(200))
            {
                // Rendered before each check so it sees what background loads have produced since
                // the last pass.
                page.Render();
                try
                {
                    check();
                    return;
                }
                catch when (waited < Timeout)
                {
                    // Blocks the test thread between tries, so the total wait is about Timeout
                    // plus the time the renders take.
                    Thread.Sleep(200);
                }
            }
        }

        /// <summary>Clicks the element found now, on the renderer, so a timer's render can't stale it.</summary>
        static void Click<T>(IRenderedComponent<T> page, Func<IElement> find) where T : Microsoft.AspNetCore.Components.IComponent =>
            page.InvokeAsync(() => find().ClickAsync(new Microsoft.AspNetCore.Components.Web.MouseEventArgs())).GetAwaiter().GetResult();

        [Fact]
        public async Task SettingsShowStoredSettingsAndSaveTheDisplayCurrency()
        {
            await Storage.UpdateSettings();
            var page = Render<SettingsPage>();
            // The wait ends once the stored settings are drawn, shown here by one of their
            // entries.
            page.WaitForAssertion(() => Assert.Contains("SEPA EUR", page.Markup), Timeout);
            Assert.Contains("SupportPhone", page.Markup);
            Assert.Contains("+7 900 000-00-01", page.Markup);

            // Changing the select saves at once; no save button is pressed.
            await page.InvokeAsync(() => page.Find("select").Change("EUR"));

            // EUR is stored as IntValue 3 under DisplayBaseCurrency, and the typed property reads
            // it back as CurrencyIds.EUR.
            page.WaitForAssertion(() => Assert.Equal(3, Store.One<ManagerSettings>().Settings["DisplayBaseCurrency"].IntValue), Timeout);
            Assert.Equal(CurrencyIds.EUR, Store.One<ManagerSettings>().DisplayBaseCurrency.ID);
        }

        [Fact]
        public void RobotsAreListedStartedAndTheirLogShown()
        {
            var page = Render<RobotsPage>();
            Until(page, () => Assert.Contains("Загрузка внешних курсов", page.Markup));
            // The row is found anew on each use because a timer render replaces the table; index 2
            // is the robot with ID 703.
            IElement row() => page.FindAll("#RobotsTable tbody tr")[2];
            Assert.False(row().QuerySelector("input").HasAttribute("checked"));

            // The start icon sets the robot alive in Store, and the ticked box shows it on the
            // page.
            Click(page, () => row().QuerySelector("span[title=Старт]"));
            Assert.True(Store.Find<RobotInfo>(703).Alive);
            Assert.True(row().QuerySelector("input").HasAttribute("checked"));

            Click(page, () => row().QuerySelector("a"));
            page.WaitForAssertion(() => Assert.Contains("Лог процесса Загрузка внешних курсов", page.Markup), Timeout);
            Assert.Contains("Ошибка загрузки: источник не отвечает", page.Markup);
            Assert.Contains("Запущен", page.Markup);

            // Row 0 is robot 701, which is stopped here.
            Click(page, () => page.FindAll("#RobotsTable tbody tr")[0].QuerySelector("span[title=Стоп]"));
            Assert.False(Store.Find<RobotInfo>(701).Alive);
        }

        [Fact]
        public void SmsAndNotificationsAreListed()
        {
            var sms = Render<SmsPage>();
            Until(sms, () => Assert.Contains("Код подтверждения: 482913", sms.Markup));
            // The payment SMS is expected in the first table row.
            Assert.Contains("Зачисление 15 000 р.", sms.FindAll("#SmsTable tbody tr")[0].TextContent);

            var notifications = Render<NotificationsPage>();
            Until(notifications, () => Assert.Contains("Поступил платёж по обмену", notifications.Markup));
            Assert.Contains("Резерв BTC ниже минимума", notifications.Markup);
            Assert.Contains("/exchange/101", notifications.Markup);
        }

        [Fact]
        public void LogShowsWarningsAndUpAndFoldsRepeats()
        {
            var page = Render<LoggingPage>();
            page.WaitForAssertion(() => Assert.Contains("Нет связи с базой данных", page.Markup), Timeout);
            // Step 1519 is not listed because only warnings and higher levels are shown.
            Assert.DoesNotContain("Шаг 1519", page.Markup);

            // Clicking a row opens its detail, where the fold button appears.
            page.FindAll("tbody tr").First(r => r.TextContent.Contains("Источник курсов")).Click();
            page.WaitForAssertion(() => Assert.Contains("Сжать строки", page.Markup), Timeout);
            page.FindAll("button").First(b => b.TextContent.Contains("Сжать строки")).Click();

            // After folding, the repeated message is one record whose Count holds the 5 repeats.
            page.WaitForAssertion(() => Assert.Single(Store.List<Logging>(), l => l.Message == "Источник курсов не отвечает"), Timeout);
            Assert.Equal(5, Store.List<Logging>().Single(l => l.Message == "Источник курсов не отвечает").Count);
        }

        [Fact]
        public void LogLineDetailShowsTheMessageAsWritten()
        {
            // Saved with angle brackets to check that the detail shows the message as text, not as
            // markup.
            Store.Save(new Logging { ID = 709, Stamp = new DateTime(2026, 12, 13, 9, 50, 0, DateTimeKind.Utc), Level = LogLevel.Warning, Section = "Courses", Message = "Курс <USD> не загружен" });
            var page = Render<LoggingPage>();
            page.WaitForAssertion(() => Assert.Contains(page.FindAll("tbody tr"), r => r.TextContent.Contains("не загружен")), Timeout);

            page.FindAll("tbody tr").First(r => r.TextContent.Contains("не загружен")).Click();
            // TextContent equals the stored string only if the brackets were rendered as text
            // rather than read as a tag.
            page.WaitForAssertion(() => Assert.Equal("Курс <USD> не загружен", page.Find("span.text-break").TextContent), Timeout);
        }

        [Fact]
        public void InfoPageIsEditedSavedAndDeleted()
        {
            // The editor's content on save is set up here, so the saved Text is this value and not
            // the HTML pushed into the editor.
            JSInterop.Setup<string>("JsFunctions.ckEditorGetContent").SetResult("<p>Новые правила</p>");
            var page = Render<InfoPagesPage>();
            page.WaitForAssertion(() => Assert.Contains("Правила", page.Markup), Timeout);
            Assert.Contains("Вопросы", page.Markup);

            Click(page, () => page.FindAll("tbody tr").First(r => r.TextContent.Contains("rules")));
            page.WaitForAssertion(() => Assert.Contains("Правила обмена", page.Markup), Timeout);
            // Opening a page pushes its stored HTML into the editor through ckEditorSetContent.
            Assert.Contains(JSInterop.Invocations, i => i.Identifier == "JsFunctions.ckEditorSetContent" && (string)i.Arguments[0] == "<p>Обмен выполняется после поступления средств.</p>");

            // The single textarea holds the page's name.
            page.InvokeAsync(() => page.FindAll("textarea").Single().Change("Правила обмена валют")).GetAwaiter().GetResult();
            Click(page, () => page.FindAll("button").First(b => b.TextContent == "Сохранить"));
            page.WaitForAssertion(() => Assert.Equal("<p>Новые правила</p>", Store.List<InfoPage>().Single(p => p.ID == "rules").Text), Timeout);
            Assert.Equal("Правила обмена валют", Store.List<InfoPage>().Single(p => p.ID == "rules").Name);

            Click(page, () => page.FindAll("button").First(b => b.TextContent == "Удалить"));
            page.WaitForAssertion(() => Assert.DoesNotContain(Store.List<InfoPage>(), p => p.ID == "rules"), Timeout);
        }

        [Fact]
        public void InfoPageWithoutIdIsRefused()
        {
            var page = Render<InfoPagesPage>();
            page.WaitForAssertion(() => Assert.Contains("Правила", page.Markup), Timeout);
            Click(page, () => page.FindAll("button").First(b => b.TextContent == "Новая"));
            Click(page, () => page.FindAll("button").First(b => b.TextContent == "Сохранить"));

            page.WaitForAssertion(() => Assert.Contains("Не указан ID страницы", page.Markup), Timeout);
            // The seeded 3 info pages are unchanged by the refused save.
            Assert.Equal(3, Store.List<InfoPage>().Count);
        }

        [Fact]
        public void WorkShiftGroupIsEditedAndItsScheduleFilled()
        {
            var page = Render<WorkShiftPage>();
            page.WaitForAssertion(() => Assert.Contains("Ольга (оператор)", page.Find("#ShedulesTable").TextContent), Timeout);
            page.WaitForAssertion(() => Assert.Contains("Дежурные по выходным", page.Markup), Timeout);

            Click(page, () => page.FindAll("li.list-group-item").First(li => li.TextContent.Contains("Операторы поддержки")));
            page.WaitForAssertion(() => Assert.Contains("Состав смен", page.Markup), Timeout);
            // The fill runs from today to tomorrow: one cycle of the day and the night shift.
            Click(page, () => page.FindAll("button").First(b => b.TextContent == "Выполнить заполнение графика"));
            // Today is taken from templates.Time.Now and compared with the schedule begins.
            var today = templates.Time.Now.Date;
            page.WaitForAssertion(() => Assert.Equal(2, Store.List<WorkShiftShedule>().Count(s => s.WorkShiftGroupID == 701 && s.Begin >= today && s.Begin < today.AddDays(1))), Timeout);
            Assert.Contains(Store.List<WorkShiftShedule>(), s => s.Begin == today && s.Client?.Name == "Manager" && s.WorkShift.Name == "Дневная");

            // A new shift starts where the latest one ends (12:00 + 12:00) and is as long as the first.
            Click(page, () => page.FindAll("button").First(b => b.TextContent == "Добавить смену"));
            // The offset 24:00 is the latest shift's 12:00 start plus its 12:00 length.
            Assert.Contains(page.FindAll("input[aria-label=Сдвиг]"), i => i.GetAttribute("value") == "24:00");
            page.InvokeAsync(() => page.FindAll("input[aria-label=Наименование]").Last().Change("Вечерняя")).GetAwaiter().GetResult();
            Click(page, () => page.FindAll("button").First(b => b.TextContent == "Сохранить"));
            page.WaitForAssertion(() => Assert.Equal("Вечерняя", Store.Find<WorkShiftGroup>(701).Shifts.Last().Name), Timeout);
            // The stored Shift of the new shift is its 24-hour offset.
            Assert.Equal(TimeSpan.FromHours(24), Store.Find<WorkShiftGroup>(701).Shifts.Last().Shift);
        }

        [Fact]
        public void WorkShiftGroupsAreCreatedAndDeletedAndScheduleLinesRemoved()
        {
            var page = Render<WorkShiftPage>();
            page.WaitForAssertion(() => Assert.Contains("Дежурные по выходным", page.Markup), Timeout);
            page.WaitForAssertion(() => Assert.Contains("Сутки", page.Find("#ShedulesTable").TextContent), Timeout);

            Click(page, () => page.FindAll("button").First(b => b.TextContent == "Создать"));
            // The create button saves a group with a default name at once.
            page.WaitForAssertion(() => Assert.Contains(Store.List<WorkShiftGroup>(), g => g.Name == "Новая группа"), Timeout);

            // The button in the Сутки row deletes that schedule line, and all of group 702's lines
            // are expected gone.
            Click(page, () => page.FindAll("#ShedulesTable tbody tr").First(r => r.TextContent.Contains("Сутки")).QuerySelector("button"));
            page.WaitForAssertion(() => Assert.DoesNotContain(Store.List<WorkShiftShedule>(), s => s.WorkShiftGroupID == 702), Timeout);

            Click(page, () => page.FindAll("li.list-group-item").First(li => li.TextContent.Contains("Дежурные по выходным")));
            page.WaitForAssertion(() => Assert.Contains("Состав смен", page.Markup), Timeout);
            Click(page, () => page.FindAll("button").First(b => b.TextContent == "Удалить"));
            // Deleting the open group removes group 702 from Store.
            page.WaitForAssertion(() => Assert.Null(Store.Find<WorkShiftGroup>(702)), Timeout);
        }

        [Fact]
        public void TestPageCascadesToItsComponentAndGoesBack()
        {
            // history.go with -1 is set up so the Back button's call has a result.
            JSInterop.Setup<string>("history.go", -1).SetResult(null);
            var page = Render<TestPage>();
            Assert.Equal("11111111", page.FindComponent<TestComponent>().Find("p").TextContent);
            // Cascad is the value the page cascades to the component, read from the instance.
            Assert.Equal("22222222", page.FindComponent<TestComponent>().Instance.Cascad);

            page.FindAll("button").First(b => b.TextContent == "Изменить заголовок").Click();
            Assert.Equal("333333", page.FindComponent<TestComponent>().Find("p").TextContent);
            page.FindAll("button").First(b => b.TextContent == "Назад").Click();
            Assert.Contains(JSInterop.Invocations, i => i.Identifier == "history.go");
        }

        [Fact]
        public void TestPageDateEditHandsTheTypedDateToThePage()
        {
            var page = Render<TestPage>();
            page.Find("input[aria-label=Дата]").Change("12.12.2026 10:00");
            // val is a private property, read by reflection after the change.
            var val = (DateTime)typeof(TestPage).GetProperty("val", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(page.Instance);
            // "12.12.2026 10:00" is read day first, giving 12 December.
            Assert.Equal(new DateTime(2026, 12, 12, 10, 0, 0), val);
        }

        [Fact]
        public async Task ActionsOnMissingRecordsAreRefused()
        {
            Assert.Equal(404, (await Repository.RobotStart(9999)).Code);
            Assert.Equal(404, (await Repository.RobotStepDebug(9999)).Code);
            Assert.Equal(404, (await Repository.GetPage("nosuchpage")).Code);
            Assert.Equal(404, (await Repository.DeletePage("nosuchpage")).Code);
            Assert.Equal(404, (await Repository.LoggingCompress(9999)).Code);
            Assert.Equal(404, (await Repository.WorkShiftGroupDelete(9999)).Code);
            // A schedule line is found by group and begin; a begin of the current time matches no
            // line.
            Assert.Equal(404, (await Repository.WorkShiftSheduleDelete(new WorkShiftShedule { WorkShiftGroupID = 701, Begin = DateTime.UtcNow })).Code);
            // A missing group throws here instead of returning a 404 result.
            await Assert.ThrowsAnyAsync<Exception>(() => Repository.GetWorkShiftGroup(9999));
        }

        [Fact]
        public async Task ScheduleIsFilledOnlyForAPeriodAndAGroupWithShifts()
        {
            var group = await Repository.GetWorkShiftGroup(701);
            group.Begin = new DateTime(2027, 1, 2, 0, 0, 0, DateTimeKind.Utc);
            group.End = group.Begin;
            // A period whose End equals Begin is refused with 400.
            Assert.Equal(400, (await Repository.WorkShiftGenerateShedules(group)).Code);

            var empty = (await Repository.WorkShiftGroupCreate(new WorkShiftGroup { Name = "Пустая" })).Value;
            empty.Begin = group.Begin;
            empty.End = group.Begin.AddDays(1);
            // A group without shifts is refused even for a one-day period.
            Assert.Equal(400, (await Repository.WorkShiftGenerateShedules(empty)).Code);

            // Two days of the 24-hour cycle of the day and the night shift.
            group.End = group.Begin.AddDays(2);
            Assert.True((await Repository.WorkShiftGenerateShedules(group)).Success);
            var lines = await Repository.GetWorkShiftShedules(701);
            // From 02.01.2027 over two days, shifts begin at 0, 12, 24 and 36 hours: the day and
            // night shift repeat every 24 hours.
            Assert.Equal(new[] { 0, 12, 24, 36 }, lines.Where(l => l.Begin >= group.Begin).Select(l => (int)(l.Begin - group.Begin).TotalHours));
        }

        [Theory]
        [InlineData("36:30", 36.5)]
        [InlineData("12", 12)]
        [InlineData("1,5", 1.5)]
        [InlineData("1.12:00:00", 36)]
        public void ShiftTextIsReadAsHours(string text, double hours)
        {
            // "36:30" reads as hours:minutes, 36.5 h; a bare number is hours; a comma decimal is
            // accepted; "1.12:00:00" is a TimeSpan of 36 h.
            var shift = new WorkShift { ShiftTxt = text };
            Assert.Equal(TimeSpan.FromHours(hours), shift.Shift);
            // Text that is no duration makes TryParseSpan return false.
            Assert.False(WorkShift.TryParseSpan("abc", out _));
        }
    }
}
