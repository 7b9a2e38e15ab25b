/*
 * Renders a striped table that sets the page's course against competitor exchangers, plus
 * synthetic rows for the current, pending and zero-profit rates. All state comes from the
 * cascading ICoursePage, and this component writes back to it: FromCur, ToCur and ZeroCourse.
 * OnInitialized starts two PageRefresh loops. OnParametersSet seeds the rows from Calc.Outers once
 * a calculator exists, then starts the same updates directly. ConcurrentsUpdateAsync rebuilds the
 * row list from the repository, appends rows with negative DomainID (-1 current, -2 pending, -3
 * zero profit) and sorts by Factor. BuildRenderTree lays out each row by that DomainID, and
 * Dispose stops both loops.
 */
using manager.client.Templates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using templates;

namespace manager.client.Shared
{
    public class CourseInfo : ComponentBase, IDisposable
    {
        /// <summary>
        /// The two polling loops created in OnInitialized; the null-conditional calls in Dispose
        /// cover disposal before they exist.
        /// </summary>
        private PageRefresh refresher, refresherConcurrent;

        /// <summary>
        /// Every derived property below dereferences page without a null check, so the component
        /// needs an ICoursePage cascaded from above.
        /// </summary>
        [CascadingParameter]
        private ICoursePage page { get; set; }

        /// <summary>
        /// When true, ConcurrentsUpdateAsync appends the DomainID -3 zero-profit row and publishes
        /// it as page.ZeroCourse; when false, page.ZeroCourse is cleared instead.
        /// </summary>
        [Parameter] public bool AddZeroCourse { get; set; } = true;

        [Inject] LocalStorage storage { get; set; }

        [Inject] private IManagerRepository repository { get; set; }

        private CourseCalc Calc => page.Calc;

        private Course Advance => page.Advance;

        /// <summary>
        /// Null while the page has no calculator; rendering and every updater skip their work in
        /// that case.
        /// </summary>
        private Course Course => page.Calc?.Course;

        /// <summary>
        /// Null until OnParametersSet copies Calc.Outers. After that each successful
        /// ConcurrentsUpdateAsync replaces the whole list. Being non-null also stops
        /// OnParametersSet from seeding again.
        /// </summary>
        private List<ViewActualOuterCourses> Concurrents { get; set; }

        private CurInfo FromCur => page.FromCur;

        private CurInfo ToCur => page.ToCur;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Course == null || Concurrents == null)
            {
                return;
            }

            builder.OpenElement(0, "table");
            builder.AddAttribute(1, "id", "tblConcurrents");
            builder.AddAttribute(2, "class", "table table-striped table-bordered small");
            builder.AddAttribute(3, "style", "width:100%");
            builder.OpenElement(4, "thead");
            builder.AddAttribute(5, "class", "text-center");
            builder.OpenElement(6, "tr");
            builder.OpenElement(7, "th");
            // The header cell links to a best-courses view addressed by the source and destination
            // currency ids and the course id.
            builder.AddContent(8, new MarkupString($"<a href='bestcourses/{(int)Course.FromID}/{(int)Course.ToID}/{Course.ID}'>Обменник</a>"));
            builder.CloseElement();
            builder.AddMarkupContent(9, "\n");
            builder.AddMarkupContent(10, "<th colspan=\"2\">Курс</th>\n");
            builder.AddMarkupContent(11, "<th colspan=\"2\">Средний курс</th>\n");
            builder.AddMarkupContent(12, "<th>Резерв</th>\n");
            builder.AddMarkupContent(13, "<th>Средний</th>\n");
            builder.AddMarkupContent(14, "<th>%</th>\n");
            builder.AddMarkupContent(15, "<th>ф%</th>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(16, "\n");
            builder.OpenElement(17, "tbody");

            bool odd = true;

            foreach (ViewActualOuterCourses item in Concurrents)
            {
                builder.OpenElement(18, "tr");
                builder.AddAttribute(19, "role", "row");
                // Blacked rows get the grey style. Synthetic rows and the own-domain row use their
                // Name as the CSS class: "actual", "advance", "last", "zero-course" or "own".
                // Other rows alternate odd/even, and the toggle still advances on styled rows.
                builder.AddAttribute(20, "class", item.Blacked ? "text-light bg-secondary" : item.DomainID < 0 || item.DomainID == storage.Settings.OwnDomain ? item.Name : odd ? "odd" : "even");

                builder.OpenElement(21, "td");
                builder.AddContent(22, item.Domain?.Name);
                builder.CloseElement();

                builder.OpenElement(24, "td");
                builder.AddAttribute(25, "class", "text-right");
                string sumFrom;
                // Source amount: a fixed BaseSource wins, then the row's own SumFrom, then
                // BaseDest / Factor; for example BaseDest 1 with Factor 0.5 shows 2. A zero Factor
                // leaves the cell blank rather than dividing by zero, and a null quotient shows as
                // 1.
                if (Course.BaseSource > 0)
                    sumFrom = Course.BaseSource == 1 ? "1" : Course.BaseSource.ToString();
                else if (item.SumFrom > 0)
                    sumFrom = item.SumFrom.GetValueOrDefault().ToString("F" + Course.From.RoundDecimal);
                else if (item.Factor == 0)
                    sumFrom = "";
                else
                    sumFrom = (Course.BaseDest / item.Factor).GetValueOrDefault(1).ToString("F" + Course.From.RoundDecimal);
                builder.AddContent(26, sumFrom);
                builder.CloseElement();

                builder.OpenElement(28, "td");
                builder.AddAttribute(29, "class", "text-right");
                string sumTo;
                // Destination amount: a fixed BaseDest wins, then the row's SumTo, then BaseSource
                // * Factor; for example BaseSource 1 with Factor 65.3 and two To decimals shows
                // 65.30. A null product shows 0.
                if (Course.BaseDest > 0)
                    sumTo = Course.BaseDest == 1 ? "1" : Course.BaseDest.ToString();
                else
                    sumTo = (item.SumTo > 0 ? item.SumTo.GetValueOrDefault() : (Course.BaseSource * item.Factor).GetValueOrDefault()).ToString("F" + Course.To.RoundDecimal);
                builder.AddContent(30, sumTo);
                builder.CloseElement();

                // Synthetic rows carry no averages, but each branch still fills exactly four cells
                // (the two average columns, reserve and average reserve) so the columns stay
                // aligned.
                if (item.DomainID < 0)
                {
                    // The zero row is created with Reserve 0, so it never takes this branch and
                    // falls through to the shifted-profit case.
                    if (ToCur != null && item.Reserve > 0)
                    {
                        builder.AddMarkupContent(31, "<td colspan=\"2\"></td>\n");
                        builder.OpenElement(32, "td");
                        builder.AddAttribute(33, "class", "text-right");
                        builder.AddContent(34, ((decimal)item.Reserve.Value).ToString("F" + Course.To.PayRoundDecimal));
                        builder.CloseElement();
                        builder.AddMarkupContent(35, "\n<td></td>");
                    }
                    else if (item.DomainID == -3 && Calc.ShiftedMaxFactor)
                    {
                        builder.AddMarkupContent(36, "<td class=\"text-right\">Минимум прибыли:</td>\n");
                        builder.OpenElement(37, "td");
                        builder.AddAttribute(38, "class", "text-right");
                        // ShiftedProfit is a fraction shown as a percentage, e.g. 0.015 becomes
                        // 1.50.
                        builder.AddContent(39, Calc.ShiftedProfit.HasValue ? (Calc.ShiftedProfit.Value * 100).ToString("F2") : "");
                        builder.CloseElement();
                        builder.AddMarkupContent(40, "\n<td colspan=\"2\"></td>");
                    }
                    else
                    {
                        builder.AddMarkupContent(41, "<td colspan=\"4\"></td>");
                    }
                }
                else
                {
                    builder.OpenElement(42, "td");
                    builder.AddAttribute(43, "class", "text-right");
                    string averageFrom;
                    // A zero AverageFactor blanks the cell. A missing one falls back to the
                    // current Factor (blank when that is zero), and then to 1.
                    if ((item.AverageFactor ?? item.Factor) == 0)
                        averageFrom = "";
                    else if (Course.BaseSource > 0)
                        averageFrom = Course.BaseSource == 1 ? "1" : Course.BaseSource.ToString();
                    else
                        averageFrom = (Course.BaseDest / (item.AverageFactor ?? item.Factor.GetValueOrDefault(1))).ToString("F" + Course.From.RoundDecimal);
                    builder.AddContent(44, averageFrom);
                    builder.CloseElement();

                    builder.OpenElement(46, "td");
                    builder.AddAttribute(47, "class", "text-right");
                    string averageTo;
                    // Like the current-rate cells but using AverageFactor, falling back to Factor;
                    // when both are null the product is 0.
                    if (Course.BaseDest > 0)
                        averageTo = Course.BaseDest == 1 ? "1" : Course.BaseDest.ToString();
                    else
                        averageTo = (Course.BaseSource * (item.AverageFactor ?? item.Factor.GetValueOrDefault())).ToString("F" + Course.To.RoundDecimal);
                    builder.AddContent(48, averageTo);
                    builder.CloseElement();

                    builder.OpenElement(50, "td");
                    builder.AddAttribute(51, "class", "text-right");
                    // Both reserves use the destination currency's payment rounding; a missing
                    // value shows as zero.
                    builder.AddContent(52, item.Reserve.GetValueOrDefault().ToString("F" + Course.To.PayRoundDecimal));
                    builder.CloseElement();

                    builder.OpenElement(54, "td");
                    builder.AddAttribute(55, "class", "text-right");
                    builder.AddContent(56, item.AverageReserve.GetValueOrDefault().ToString("F" + Course.To.PayRoundDecimal));
                    builder.CloseElement();
                }

                // The % column prices profit at the destination's current Price, and the ф% column
                // below uses its HistoryPrice. The zero row always shows 0.00 because its factor
                // is built for zero profit. The cell stays empty until the calculator destination
                // and both currencies are known.
                builder.OpenElement(57, "td");
                builder.AddAttribute(58, "class", "text-right");
                if (item.DomainID == -3)
                {
                    builder.AddMarkupContent(59, "<span>0.00</span>");
                }
                else if (Calc?.Dest != null && FromCur != null && ToCur != null)
                {
                    // The current-rate row (-1) is evaluated at the calculator's NewFactor rather
                    // than its stored Factor; a row without a Factor is treated as 1. The fraction
                    // is scaled by 100 for display.
                    decimal factor = item.DomainID == -1 ? Calc.NewFactor : item.Factor.GetValueOrDefault(1);
                    builder.AddContent(60, (Course.ProfitByFactor(FromCur, ToCur, factor, Calc.Dest.Info.Price.GetValueOrDefault()) * 100).ToString("F2"));
                }
                builder.CloseElement();

                builder.OpenElement(63, "td");
                builder.AddAttribute(64, "class", "text-right");
                if (item.DomainID == -3)
                {
                    builder.AddMarkupContent(65, "<span>0.00</span>");
                }
                else if (Calc?.Dest != null && FromCur != null && ToCur != null)
                {
                    decimal factor = item.DomainID == -1 ? Calc.NewFactor : item.Factor.GetValueOrDefault(1);
                    builder.AddContent(66, (Course.ProfitByFactor(FromCur, ToCur, factor, Calc.Dest.Info.HistoryPrice.GetValueOrDefault()) * 100).ToString("F2"));
                }
                builder.CloseElement();

                builder.CloseElement();
                odd = !odd;
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Stops both polling loops so they no longer call back into a removed component.
        /// </summary>
        public void Dispose()
        {
            refresher?.Dispose();
            refresherConcurrent?.Dispose();
        }

        /// <summary>
        /// Runs its body only until Concurrents has been seeded, so later parameter changes do not
        /// reset the rows or restart the fetches.
        /// </summary>
        protected override void OnParametersSet()
        {
            base.OnParametersSet();

            if (Calc == null || Concurrents != null)
            {
                return;
            }

            // Missing currencies are filled from the calculator so the first render can compute
            // profits; FromCurUpdate and ToCurUpdate later overwrite them with fresh server data.
            if (page.FromCur == null)
                page.FromCur = Calc.Source.Info;

            if (page.ToCur == null)
                page.ToCur = Calc.Dest.Info;

            Concurrents = Calc.Outers;
            // Both calls are started without awaiting, so the first paint shows Calc.Outers and
            // fresher data arrives through their own StateHasChanged calls.
            refresh();
            ConcurrentsUpdateAsync();
            StateHasChanged();
        }

        protected override void OnInitialized()
        {
            // Both loops start before any data exists; each update method returns early while
            // Course is null.
            refresher = PageRefresh.Run(refresh, 1500);
            refresherConcurrent = PageRefresh.Run(ConcurrentsUpdateAsync, 1500);
        }

        private ViewActualOuterCourses ZeroCourse => page.ZeroCourse;

        protected async Task refresh()
        {
            // The three fetches run concurrently; refresh completes when the last one finishes.
            await Task.WhenAll(AdvanceUpdate(), FromCurUpdate(), ToCurUpdate());
        }

        /// <summary>
        /// When the pending Advance differs from the live Course, it is sent to the repository. On
        /// result code 0 the server's Actual is copied in, unless managing is manual. When the two
        /// match, Actual is cleared (again unless manual), so ConcurrentsUpdateAsync adds no
        /// pending row. Failures are only logged to the console.
        /// </summary>
        protected async Task AdvanceUpdate()
        {
            try
            {
                if (Course == null || Advance == null)
                {
                    return;
                }

                if (!Course.IsEqual(Advance))
                {
                    Result<Course> result = await repository.CourseAdvanceUpdate(Advance);

                    if (result.Code == 0 && !Advance.ManualManaging)
                    {
                        Advance.Actual = result.Value.Actual;
                    }

                    StateHasChanged();

                    return;
                }

                if (!Advance.ManualManaging)
                {
                    Advance.Actual = null;
                }

                StateHasChanged();
            }
            catch (Exception ex)
            {
                Console.WriteLine("AdvanceUpdate refresh error " + ex.Message + ex.StackTrace);
            }
        }

        protected async Task ConcurrentsUpdateAsync()
        {
            try
            {
                if (Course == null)
                {
                    return;
                }

                // The second argument tells the repository whether rows were already loaded.
                Result<List<ViewActualOuterCourses>> result = await repository.GetCourseConcurrents(this.Course.ID, this.Concurrents != null, DateTime.MinValue, 5, 10);

                // A failed call or an empty list keeps the previously shown rows.
                if (result.Fail || result.Value?.Count == 0)
                {
                    return;
                }

                List<ViewActualOuterCourses> rows = result.Value;

                ViewActualOuterCourses ownCourse = null;
                // SingleOrDefault throws if several rows share the own domain; the catch below
                // then leaves the previous rows in place.
                ViewActualOuterCourses ownRow = rows.SingleOrDefault(c => c.DomainID == storage.Settings.OwnDomain);

                if (ownRow != null)
                {
                    ownRow.Name = "own";

                    // The own exchanger's row counts as the current rate only when both its sums
                    // equal Course.Actual exactly.
                    if (Course?.Actual?.SumFrom == ownRow.SumFrom && Course?.Actual?.SumTo == ownRow.SumTo)
                    {
                        ownCourse = ownRow;
                    }
                }

                // Without a matching own row, a synthetic -1 row is built from Course.Actual, with
                // its reserve taken from the destination currency.
                if (Course?.Actual != null && ownCourse == null)
                {
                    ViewActualOuterCourses actual = new ViewActualOuterCourses { DomainID = -1, Name = "actual", Domain = new OuterCourseDomain { Name = "Текущий курс" } };
                    actual.AverageReserve = 0;
                    actual.Factor = Course.Actual.Factor;
                    actual.Stamp = Course.Actual.Stamp;
                    actual.Reserve = (float)(ToCur?.Reserve ?? 0);
                    ownCourse = actual;
                    rows.Add(ownCourse);

                    if (Advance?.Actual != null)
                    {
                        // A -2 row is added only when the pending rate's sums differ from the live
                        // ones. The -1 row is then relabelled "last", which changes both its CSS
                        // class and its displayed domain name.
                        if (Course.Actual.SumFrom != Advance.Actual.SumFrom || Course.Actual.SumTo != Advance.Actual.SumTo)
                        {
                            ViewActualOuterCourses advance = new ViewActualOuterCourses { DomainID = -2, Name = "advance", Domain = new OuterCourseDomain { Name = "Новый курс" } };
                            advance.AverageReserve = 0;
                            advance.Factor = Advance.Actual.Factor;
                            advance.Stamp = Advance.Actual.Stamp;
                            advance.Reserve = (float)(ToCur?.Reserve ?? 0);

                            ownCourse.Name = "last";
                            ownCourse.Domain.Name = "Действующий курс";
                            rows.Add(advance);
                        }
                    }
                }

                if (FromCur != null && ToCur != null && AddZeroCourse)
                {
                    page.ZeroCourse = new ViewActualOuterCourses { DomainID = -3, Name = "zero-course", Domain = new OuterCourseDomain { Name = "Нулевой курс" }, AverageReserve = 0, Stamp = Time.Now, Reserve = 0 };
                    // The zero row's factor is whatever FactorByProfit returns for zero profit at
                    // the destination's current Price. It is rebuilt each cycle and shared through
                    // page.ZeroCourse.
                    ZeroCourse.Factor = Course.FactorByProfit(FromCur, ToCur, 0, ToCur.Price.GetValueOrDefault());
                    rows.Add(ZeroCourse);
                }
                else
                {
                    page.ZeroCourse = null;
                }

                // Sorted by Factor from highest to lowest; rows with a null Factor sort last
                // because LINQ treats null as the smallest value.
                Concurrents = rows.OrderByDescending(c => c.Factor).ToList();
            }
            catch (Exception err)
            {
                Console.WriteLine("ConcurrentsUpdateAsync refresh error " + err.MessageTrace());
            }
            finally
            {
                // Re-renders through InvokeAsync on every exit path, including the early returns
                // and errors above.
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Replaces page.ToCur with fresh currency info from the repository. On error only the
        /// message is printed and the previous value stays.
        /// </summary>
        protected async Task ToCurUpdate()
        {
            try
            {
                if (Course == null)
                {
                    return;
                }

                page.ToCur = await repository.GetCurrencyInfo(Course.ToID, true);
                StateHasChanged();
            }
            catch (Exception err)
            {
                Console.WriteLine(err.Message);
            }
        }

        /// <summary>
        /// Mirrors ToCurUpdate for the source currency, updating page.FromCur.
        /// </summary>
        protected async Task FromCurUpdate()
        {
            try
            {
                if (Course == null)
                {
                    return;
                }

                page.FromCur = await repository.GetCurrencyInfo(Course.FromID, true);
                StateHasChanged();
            }
            catch (Exception err)
            {
                Console.WriteLine(err.Message);
            }
        }
    }
}
