/*
 * Bunit tests for the currency, course, chain, ring and reserve pages, plus direct calls to the
 * shared Repository for the rules behind them. Each page test renders a page, waits through
 * Refreshed until the page's own refresh has drawn the expected data, then acts on the markup and
 * checks the result in the in-memory Store that PageTest supplies. Several tests first change
 * Store objects, such as manager settings or CurInfo prices, before rendering, so the page's first
 * refresh already reads the changed values.
 */
using Bunit;
using manager.client.Pages;
using shared;

namespace manager.tests
{
    public class CurrenciesTests : PageTest
    {
        /// <summary>
        /// The pages refresh from their own timers, whenever these tick; so the test renders the
        /// page until the assertion holds.
        /// </summary>
        static void Refreshed<T>(IRenderedComponent<T> page, Action assertion) where T : Microsoft.AspNetCore.Components.IComponent
        {
            // The deadline is checked only in the exception filter, so an assertion that still
            // fails after 15 s is not caught and surfaces with its own message.
            var until = DateTime.UtcNow.AddSeconds(15);
            while (true)
            {
                // The page is rendered again before every attempt, the first one included, so
                // markup changed by a timer tick since the last render becomes visible to the
                // assertion.
                page.Render();
                try
                {
                    // Any exception counts as "not yet", including a Find that matches no element,
                    // so the assertion may also perform actions that need an element to appear
                    // first.
                    assertion();
                    return;
                }
                catch (Exception) when (DateTime.UtcNow < until)
                {
                    // Sleeps 200 ms between attempts, so a 15 s window allows roughly 75 attempts.
                    Thread.Sleep(200);
                }
            }
        }

        [Fact]
        public void CurrenciesListShowsReservesAndTogglesDirection()
        {
            var page = Render<CurrenciesPage>();
            // The wait keys on a reserve amount in the table body, which only shows once data has
            // loaded, so the later checks run against a filled table.
            Refreshed(page, () => Assert.Contains("2 500 000.00 RUB", page.Find("tbody").TextContent));
            Assert.Contains("Пусто", page.Markup);

            // The collect button of the USD row (second row).
            page.FindAll("tbody tr")[1].QuerySelector("label.btn-outline-success").Click();

            // The click only sends the request; the new direction reaches the Store
            // asynchronously, so the check is retried rather than made at once.
            Refreshed(page, () => Assert.Equal(BalanceDirect.directed, Store.Find<Currency>(2).BalanceDirect));
        }

        [Fact]
        public void CurrencyPageShowsFlowsAndSavesTheCurrency()
        {
            // Route parameters are passed as strings, as they would arrive from the URL.
            var page = Render<CurrencyPage>(p => p.Add(x => x.id, "2"));
            Refreshed(page, () => Assert.Contains("Карта USD", page.Markup));
            // Second refresh loads the flows: RUB came in by course 301.
            Refreshed(page, () => Assert.Contains("course/301", page.Markup));

            page.Find("input[aria-label='Минимальный резерв']").Change("1500");
            // The button is matched by text, and First throws if no Save button is drawn yet.
            page.FindAll("button").First(b => b.TextContent.Contains("Сохранить")).Click();

            Refreshed(page, () => Assert.Equal(1500, Store.Find<Currency>(2).MinBalance));
        }

        [Fact]
        public void PriceHistoryShowsThePurchases()
        {
            var page = Render<CurrencyPriceHistoryPage>(p => p.Add(x => x.idstr, "2"));
            Refreshed(page, () => Assert.Contains("Итого:", page.Markup));
            // The amount is searched in the joined text of every row, so it passes whichever row
            // shows it.
            Assert.Contains("6 250.00 USD", string.Concat(page.FindAll("tr").Select(r => r.TextContent)));
            Assert.Contains("exchange/100", page.Markup);
        }

        [Fact]
        public void CourseListShowsCoursesAndChangesProfitAndActivity()
        {
            var page = Render<CoursesPage>();
            Refreshed(page, () => Assert.Contains("305", page.Markup));
            Assert.Contains("Карта USD", page.Markup);

            var row = page.FindAll("tr.report-line").First(r => r.TextContent.Contains("300"));
            // The value is typed as a percent, so 1.5 is expected in the Store as 1.5 / 100 =
            // 0.015.
            row.QuerySelector("td.list-min-edit input").Change("1.5");
            Refreshed(page, () => Assert.Equal(0.015m, Store.Find<Course>(300).MinProfit));

            row = page.FindAll("tr.report-line").First(r => r.TextContent.Contains("303"));
            // Index 1 picks the second checkbox of the row, and the expectation ties it to
            // ActiveAdmin.
            row.QuerySelectorAll("input[type=checkbox]")[1].Change(true);
            Refreshed(page, () => Assert.True(Store.Find<Course>(303).ActiveAdmin));
        }

        [Fact]
        public void CourseCreateNamesTheDirectionThatExists()
        {
            var page = Render<CoursesPage>();
            Refreshed(page, () => Assert.Contains("305", page.Markup));
            page.FindAll("button").First(b => b.TextContent.Trim() == "Новый").Click();
            // The select only exists after the create form opens, so the Change runs inside
            // Refreshed and is retried until Find succeeds.
            Refreshed(page, () => page.Find("#createCourseFrom").Change(CurrencyIds.USD.ToString()));
            page.Find("#createCourseTo").Change(CurrencyIds.RUB.ToString());
            page.FindAll("button").First(b => b.TextContent.Trim() == "Отправить").Click();
            // The message is read from the CourseCreate component's own card, so text elsewhere on
            // the page cannot satisfy the check.
            Refreshed(page, () => Assert.StartsWith("Course USD > RUB:", page.FindComponent<manager.client.Shared.CourseCreate>().Find(".card-body p").TextContent));
        }

        [Fact]
        public void CoursePageShowsCalculationAndSaves()
        {
            var page = Render<CoursePage>(p => p.Add(x => x.id, "300"));
            Refreshed(page, () => Assert.Contains("Настройка курса # 300", page.Markup));
            Assert.Contains("Обменник Бета", page.Markup);

            page.FindAll("button").First(b => b.TextContent.Contains("Сохранить")).Click();
            // The check asserts only that saving leaves more than eight lines on course 300, not
            // their values.
            Refreshed(page, () => Assert.True(Store.Find<Course>(300).Lines.Count > 8));
        }

        [Fact]
        public void BestCoursesShowCompetitors()
        {
            // From, to and course ids are passed as strings; the wait on the currency's long name
            // confirms the source currency was resolved.
            var page = Render<BestCoursesPage>(p => p.Add(x => x.from, "2").Add(x => x.to, "5").Add(x => x.course, "300"));
            Refreshed(page, () => Assert.Contains("Доллар США (карта)", page.Markup));
            Assert.Contains("Обменник Гамма", page.Find("#RobotsTable").TextContent);
        }

        [Fact]
        public void BestCoursesFollowTheRouteToAnotherPair()
        {
            var page = Render<BestCoursesPage>(p => p.Add(x => x.from, "2").Add(x => x.to, "5").Add(x => x.course, "300"));
            Refreshed(page, () => Assert.Equal("Доллар США (карта)", page.Find("div.row span.mr-3").TextContent));

            // The same page instance gets the reverse pair, as when the user follows a link.
            page.Render(p => p.Add(x => x.from, "5").Add(x => x.to, "2").Add(x => x.course, "301"));
            Refreshed(page, () => Assert.Equal("Рубль (карта)", page.Find("div.row span.mr-3").TextContent));
            // RUB > USD is quoted per one dollar given.
            Assert.Equal("1", page.Find("#RobotsTable tbody tr").QuerySelectorAll("td")[3].TextContent);
        }

        [Fact]
        public void CurrenciesAbsoluteDeltaOfACurrencyPricedInTheDisplayBase()
        {
            // Dollars are shown, and the euro is priced in dollars: 1.09 now against 1.07.
            var settings = Store.One<ManagerSettings>();
            // The settings object from the Store is mutated in place, so the page sees the change
            // without any save call.
            settings.DisplayBaseCurrency = Store.Find<Currency>(2);
            settings.DisplayBaseCurrencyPrice = 0.75m;
            var eur = Store.List<CurInfo>().First(i => i.Currency.ID == (CurrencyIds)3);
            // PriceCurrency is a fresh Currency with only its ID set, so the page has to resolve
            // the code it shows by ID rather than by reading that object's other fields.
            eur.PriceCurrency = new Currency { ID = (CurrencyIds)2 };
            eur.Price = 1.09m;
            eur.HistoryPrice = 1.07m;

            var page = Render<CurrenciesPage>();
            Refreshed(page, () => Assert.Contains("SEPA EUR", page.Find("tbody").TextContent));
            var cells = page.FindAll("tbody tr").First(r => r.TextContent.Contains("SEPA EUR")).QuerySelectorAll("td");
            // Cells are taken by position: cell 1 holds the unit price and cell 2 the change in
            // value.
            Assert.Equal("1.09 USD", cells[1].TextContent.Trim());
            // 800 EUR gained 0.02 USD each: 16 USD, like the cost columns not divided again.
            Assert.Equal("16.00 USD", cells[2].TextContent.Trim());
        }

        [Fact]
        public void CurrenciesWithoutDisplayBaseShowAnUnpricedCurrency()
        {
            var settings = Store.One<ManagerSettings>();
            // With no display base and no EUR price the row still renders, and its price cell
            // falls back to a bare 0.00 with no currency code.
            settings.DisplayBaseCurrency = null;
            settings.DisplayBaseCurrencyPrice = null;
            Store.List<CurInfo>().First(i => i.Currency.ID == (CurrencyIds)3).Price = null;

            var page = Render<CurrenciesPage>();
            Refreshed(page, () => Assert.Contains("SEPA EUR", page.Find("tbody").TextContent));
            var cells = page.FindAll("tbody tr").First(r => r.TextContent.Contains("SEPA EUR")).QuerySelectorAll("td");
            Assert.Equal("0.00", cells[1].TextContent.Trim());
        }

        [Fact]
        public void CourseManualModeKeepsTheComputedColumn()
        {
            var page = Render<CoursePage>(p => p.Add(x => x.id, "300"));
            Refreshed(page, () => Assert.Contains("Настройка курса # 300", page.Markup));
            // While the draft matches the course its actual rate is cleared.
            Refreshed(page, () => Assert.Null(page.Instance.Advance?.Actual));

            page.FindAll("label").First(l => l.TextContent.Contains("Ручной")).Click();
            page.Find("input[aria-label='Получаем']").Change("2");

            // The row is the input's parent element, where the input-group append holding the
            // computed amount sits beside the typed value.
            var row = page.Find("input[aria-label='Получаем']").ParentElement;
            Assert.Equal("2", page.Find("input[aria-label='Получаем']").GetAttribute("value"));
            // These assertions run right after the change, without waiting, so they check that
            // editing leaves the typed 2 in place and the appended amount at 1.00 USD.
            Assert.Equal("1.00 USD", row.QuerySelector(".input-group-append").TextContent.Trim());
        }

        [Fact]
        public void CurrencyEditKeepsTheSavedColumn()
        {
            var page = Render<CurrencyPage>(p => p.Add(x => x.id, "2"));
            Refreshed(page, () => Assert.Contains("Карта USD", page.Markup));

            page.Find("input[aria-label='Минимальный резерв']").Change("1500");

            var row = page.Find("input[aria-label='Минимальный резерв']").ParentElement;
            Assert.Equal("1500", page.Find("input[aria-label='Минимальный резерв']").GetAttribute("value"));
            // The appended figure stays at the saved reserve of 1 000.00 USD while the input holds
            // the unsaved 1500.
            Assert.Equal("1 000.00 USD", row.QuerySelector(".input-group-append").TextContent.Trim());
        }

        [Fact]
        public void CourseChainsShowPriceAndAddAStep()
        {
            var page = Render<CourseChainPage>();
            Refreshed(page, () => Assert.Contains("SEPA EUR", page.Markup));
            // Clicking the row for the USD card selects that currency's chain, which brings up the
            // recalculate button awaited next.
            page.FindAll("tbody tr").First(r => r.TextContent.Contains("Карта USD")).Click();
            Refreshed(page, () => Assert.Contains("Пересчитать", page.Markup));

            page.FindAll("button").First(b => b.TextContent.Contains("Пересчитать")).Click();
            // The recalculated price is rounded to four places before comparing, so digits past
            // 0.7494 do not matter.
            Refreshed(page, () => Assert.Equal(0.7494m, Math.Round(Store.List<CurInfo>().First(i => i.Currency.ID == (CurrencyIds)2).Price.Value, 4)));

            page.FindAll("button").First(b => b.TextContent.Contains("Создать")).Click();
            Refreshed(page, () => Assert.Contains("Отмена", page.Markup));
            // The Save click is followed by no wait, so the count is read immediately and still
            // shows six chains.
            page.FindAll("button").First(b => b.TextContent.Contains("Сохранить")).Click();
            // No course chosen: the stand-in refuses the step.
            Assert.Equal(6, Store.List<CourseChain>().Count);
        }

        [Fact]
        public void CourseRingsHideYoungRings()
        {
            var page = Render<CourseRingsPage>();
            Refreshed(page, () => Assert.Contains("Bitcoin", page.Markup));
            // Exactly three table rows are expected once the rings have loaded.
            Assert.Equal(3, page.FindAll("tbody tr").Count);
        }

        [Fact]
        public async Task BestReservesReadTheCurrencyPairs()
        {
            // The range is split into six slots, matching the six entries expected per currency.
            var history = await Repository.BestReserveHistory(new DateTime(2026, 12, 8, 0, 0, 0, DateTimeKind.Utc), new DateTime(2026, 12, 14, 0, 0, 0, DateTimeKind.Utc), 6);
            Assert.Equal(0, history.Code);
            // The result is a dictionary keyed by currency id, whose tuple holds the Currency and
            // its list of slot lines.
            var usd = history.Value[(CurrencyIds)2];
            Assert.Equal("Доллар США (карта)", usd.Item1.LongName);
            Assert.Equal(6, usd.Item2.Count);
            // 6 250 bought at a price of 0.75 gives 4 687.5 as the sum of reserve price changes
            // across the slots.
            Assert.Equal(6250m * 0.75m, usd.Item2.Sum(l => l.ReservePriceChanges));

            var page = Render<BestReservesPage>();
            Refreshed(page, () => Assert.Contains("Bitcoin", page.Markup));
        }

        [Fact]
        public void BestReservesChartMoreCurrenciesThanColours()
        {
            // Twenty more currencies: 24 lines against 21 colours.
            for (int i = 100; i < 120; i++)
            {
                // The loop from 100 to 119 adds twenty currencies, each with a CurInfo priced in
                // currency 1 so it has a value to chart.
                Store.List<Currency>().Add(new Currency { ID = (CurrencyIds)i, Name = "C" + i, SmallName = "C" + i, LongName = "Валюта " + i, AdminName = "C" + i, PaySystemID = (PaySystemIds)10, PayRoundDecimal = 2, RoundDecimal = 2 });
                Store.List<CurInfo>().Add(new CurInfo { Currency = new Currency { ID = (CurrencyIds)i }, ReserveAll = 100, Price = 1, HistoryPrice = 1, PriceCurrency = new Currency { ID = (CurrencyIds)1 } });
            }

            var page = Render<BestReservesPage>();
            // Waiting for the last added currency shows every line was drawn even after the
            // colours ran out; the Bitcoin check confirms the earlier lines are still there.
            Refreshed(page, () => Assert.Contains("Валюта 119", page.Markup));
            Assert.Contains("Bitcoin", page.Markup);
        }

        [Fact]
        public async Task CourseRulesAndErrors()
        {
            // Creating: the same currency twice, an existing direction, then a new one.
            Assert.Equal(4003, (await Repository.CourseCreate((CurrencyIds)2, (CurrencyIds)2)).Code);
            // Code 4003 is what the same currency on both sides returns, and 4009 what an already
            // existing direction returns.
            Assert.Equal(4009, (await Repository.CourseCreate((CurrencyIds)2, (CurrencyIds)5)).Code);
            var created = await Repository.CourseCreate((CurrencyIds)3, (CurrencyIds)2);
            Assert.Equal(0, created.Code);
            // The factor of the new EUR to USD course is compared after rounding to four places.
            Assert.Equal(1.0715m, Math.Round(created.Value.Actual.Factor, 4));

            // A percent goes as percent * 1000 and comes back as a fraction, by direction.
            var min = await Repository.CourseMinProfitChange(300, 2.5m, CourseDirects.backward);
            Assert.Equal(0.025m, min.Value);
            // The backward direction writes MinProfitDirReverse, leaving MinProfit untouched.
            Assert.Equal(0.025m, Store.Find<Course>(300).MinProfitDirReverse);

            // A missing course, an inactive one and the minimum profit's limit on the new factor.
            Assert.Equal(404, (await Repository.GetCourse(999)).Code);
            var inactive = await Repository.GetCourse(305);
            Assert.Contains("SEPA EUR", inactive.Value.NoActiveReason);
            var calc = await Repository.GetCourse(300);
            // The calculated new factor of 90.21 is exact, so no rounding is applied before
            // comparing.
            Assert.Equal(90.21m, calc.Value.NewFactor);
            Assert.Equal(BalanceDirects.Normal, calc.Value.SourceDirect);

            // Manual rates must agree with their amounts.
            var course = calc.Value.Course;
            course.ManualManaging = true;
            course.Actual = new CourseValue { SumFrom = 1, SumTo = 95, Factor = 90 };
            // 95 received for 1 given is a rate of 95, which disagrees with the stated factor of
            // 90, so CourseSet returns -1002.
            Assert.Equal(-1002, (await Repository.CourseSet(course)).Code);
        }

        [Fact]
        public async Task CurrencyRulesAndErrors()
        {
            var usd = Store.Find<Currency>(2);
            // A JSON round trip gives an independent copy, so the refused change cannot reach the
            // stored currency through a shared reference.
            var copy = api.Json.Read<Currency>(api.Json.Write(usd));
            copy.MaxBalance = 100;
            var refused = await Repository.CurrencySet(copy);
            Assert.Equal(400, refused.Code);
            // The stored maximum balance stays at 20000, showing a refused save changes nothing.
            Assert.Equal(20000, Store.Find<Currency>(2).MaxBalance);

            // 7 is passed as a balance direction that the call answers with 400.
            Assert.Equal(400, (await Repository.CurrencySetBalanceDirect((CurrencyIds)2, 7)).Code);
            // An unknown currency id makes GetCurrencyInfo throw rather than return an error code.
            await Assert.ThrowsAnyAsync<Exception>(() => Repository.GetCurrencyInfo((CurrencyIds)77));

            // Balance history: today's reserve less what was bought after each slot.
            var history = await Repository.CurrencyHistory((CurrencyIds)2, new DateTime(2026, 12, 8, 0, 0, 0, DateTimeKind.Utc), new DateTime(2026, 12, 14, 0, 0, 0, DateTimeKind.Utc), 6);
            // 6 250 was bought after the first slot, so that slot shows 12 500 minus 6 250, while
            // the last slot shows the full 12 500.
            Assert.Equal(12500m - 6250m, history.Value[0].Balance);
            Assert.Equal(12500m, history.Value[5].Balance);

            // A chain price needs an active variant.
            Assert.Equal(-2, (await Repository.UpdatePrice((CurrencyIds)5)).Code);
        }
    }
}
