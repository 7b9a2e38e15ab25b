/*
 * Renders two tables with the same layout: one for currency brought in and one for currency paid
 * out, each built from a CurInfo list and led by a totals row. When a list is missing or empty, a
 * short message replaces its table, but the wrapping div with the Class parameter is still
 * emitted. Sum columns use as many decimals as the currency's PayRoundDecimal, and percentages use
 * two. ShowAverageSum adds or removes the average column in the header, totals and rows together.
 * Rows whose counterpart currency equals Selected get an extra actual class, and the outflow table
 * carries two more columns from CoursePosition and LiderProfit.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using shared;
using shared.client;

namespace manager.client.Shared
{
    public class CurrencyStreams : ComponentBase
    {
        /// <summary>
        /// Two-digit day, month and year, then 24-hour time; the dots are literal, while the colon
        /// is replaced by the culture's time separator.
        /// </summary>
        private const string DateFormat = "dd.MM.yy HH:mm";
        private const string TableClass = "table table-striped table-bordered table-sm";

        /// <summary>
        /// Supplies InFlow and OutFlow, their InFlowSum and OutFlowSum totals, and the currency
        /// whose rounding sets the number format.
        /// </summary>
        [Parameter]public CurInfo Currency { get; set; }
        /// <summary>
        /// Compared with each row's counterpart ID: the inflow table checks OutCurrencyID and the
        /// outflow table checks InCurrencyID.
        /// </summary>
        [Parameter]public CurrencyIds? Selected { get; set; }
        /// <summary>
        /// Applied to both wrapping divs, so the two sections always share one layout class.
        /// </summary>
        [Parameter]public string Class { get; set;}
        /// <summary>
        /// Defaults to showing the average column; a parent that passes false gets tables one
        /// column narrower.
        /// </summary>
        [Parameter] public bool ShowAverageSum { get; set; } = true;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", Class);
            // Null propagation makes Count > 0 false when Currency or InFlow is null, because a
            // null int? compared with 0 yields false; both cases show the empty message instead.
            if (Currency?.InFlow?.Count > 0)
            {
                // Builds a fixed-point format from the rounding digits: with PayRoundDecimal 2
                // this is F2, so a sum of 12.3456 prints as 12.35. Currency.Currency must be
                // non-null whenever the list has entries.
                var payFormat = "F" + Currency.Currency.PayRoundDecimal;
                builder.OpenElement(2, "p");
                builder.AddMarkupContent(3, "Наполнение валюты с ");
                builder.AddContent(4, Currency.InFlowSum.Begin.ToString(DateFormat));
                builder.AddMarkupContent(5, " по ");
                builder.AddContent(6, Currency.InFlowSum.End.ToString(DateFormat));
                builder.CloseElement();
                builder.AddMarkupContent(7, "\n");
                builder.OpenElement(8, "table");
                builder.AddAttribute(9, "class", TableClass);
                builder.AddAttribute(10, "style", "width:100%");
                builder.OpenElement(11, "thead");
                builder.AddAttribute(12, "class", "text-center");
                builder.OpenElement(13, "tr");
                builder.AddMarkupContent(14, "<th>Отдали валюту</th>");
                // The header cell and the body cells of the average column share this flag;
                // changing one condition without the others would shift later columns under the
                // wrong headings.
                if (ShowAverageSum)
                    builder.AddMarkupContent(15, "<th title=\"Средняя сумма операции обмена\">За обмен</th>");
                builder.AddMarkupContent(16, "<th>Объём</th>\n");
                builder.AddMarkupContent(17, "<th>%</th>\n");
                builder.AddMarkupContent(18, "<th>+%</th>");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(19, "\n");
                builder.OpenElement(20, "tbody");
                builder.OpenElement(21, "tr");
                builder.AddAttribute(22, "role", "row");
                builder.AddAttribute(23, "class", "odd");
                // The totals row is always marked odd, and the loop starts with odd false, so
                // striping continues after the total: total odd, first flow row even, second flow
                // row odd.
                builder.AddMarkupContent(24, "<td>Всего</td>");
                if (ShowAverageSum)
                {
                    builder.OpenElement(25, "td");
                    builder.AddAttribute(26, "class", "text-right");
                    builder.AddContent(27, Currency.InFlowSum.AverageSum.ToString(payFormat));
                    builder.CloseElement();
                }
                builder.OpenElement(28, "td");
                builder.AddAttribute(29, "class", "text-right");
                builder.AddContent(30, Currency.InFlowSum.Sum.ToString(payFormat));
                builder.CloseElement();
                builder.AddMarkupContent(31, "\n");
                builder.OpenElement(32, "td");
                builder.AddAttribute(33, "class", "text-right");
                builder.AddContent(34, Currency.InFlowSum.Percept.ToString("F2"));
                builder.CloseElement();
                builder.AddMarkupContent(35, "\n");
                builder.OpenElement(36, "td");
                builder.AddAttribute(37, "class", "text-right");
                // Profit is held as a fraction and scaled to percent here, so 0.0125 becomes 1.25,
                // whereas Percept is printed unscaled.
                builder.AddContent(38, (Currency.InFlowSum.Profit * 100m).ToString("F2"));
                builder.CloseElement();
                builder.CloseElement();

                var odd = false;
                foreach (CurrencyFlow flow in Currency.InFlow)
                {
                    // The same sequence numbers repeat on every loop pass. Without keys, the
                    // renderer matches rows by position, so reordering InFlow updates existing
                    // rows in place.
                    builder.OpenElement(39, "tr");
                    builder.AddAttribute(40, "role", "row");
                    // Produces odd or even plus actual for the selected counterpart; for example,
                    // the first flow row gets "even actual" when its OutCurrencyID equals
                    // Selected.
                    builder.AddAttribute(41, "class", (odd ? "odd" : "even") + (flow.OutCurrencyID == Selected ? " actual" : ""));
                    builder.OpenElement(42, "td");
                    // The td is opened in every case, so a row with no OutCurrency keeps its
                    // column count with an empty first cell.
                    if (flow.OutCurrency is not null)
                    {
                        // Without a CourseID, the cell is plain text "pay system : currency"; a
                        // null pay system leaves only the separator before the currency name. With
                        // a CourseID, ObjectLinkExt.HLink builds a Course link labelled with both
                        // short names in brackets.
                        if (flow.CourseID == null)
                            builder.AddContent(43, flow.OutCurrency.PaySystem?.SmallName + " : " + flow.OutCurrency.SmallName);
                        else
                            builder.AddContent(44, ObjectLinkExt.HLink(new ObjectLink(ObjectLinkTypes.Course, flow.CourseID.ToString()),
                                $"[{flow.OutCurrency.PaySystem?.SmallName}:{flow.OutCurrency.SmallName}]"));
                    }
                    builder.CloseElement();
                    if (ShowAverageSum)
                    {
                        builder.OpenElement(45, "td");
                        builder.AddAttribute(46, "class", "text-right");
                        builder.AddContent(47, flow.AverageSum.ToString(payFormat));
                        builder.CloseElement();
                    }
                    builder.OpenElement(48, "td");
                    builder.AddAttribute(49, "class", "text-right");
                    builder.AddContent(50, flow.Sum.ToString(payFormat));
                    builder.CloseElement();
                    builder.AddMarkupContent(51, "\n");
                    builder.OpenElement(52, "td");
                    builder.AddAttribute(53, "class", "text-right");
                    builder.AddContent(54, flow.Percept.ToString("F2"));
                    builder.CloseElement();
                    builder.AddMarkupContent(55, "\n");
                    builder.OpenElement(56, "td");
                    builder.AddAttribute(57, "class", "text-right");
                    builder.AddContent(58, (flow.Profit * 100m).ToString("F2"));
                    builder.CloseElement();
                    builder.CloseElement();
                    odd = !odd;
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // Sits inside the div opened above, so the Class styling also applies to the
                // message.
                builder.AddMarkupContent(59, "<span>Операций по наполнению нет.</span>");
            }
            builder.CloseElement();
            builder.AddMarkupContent(60, "\n");

            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", Class);
            // Uses the same null-or-empty rule as the inflow check, applied to OutFlow.
            if (Currency?.OutFlow?.Count > 0)
            {
                // Recomputed here because the inflow block's variable exists only inside its own
                // branch.
                var payFormat = "F" + Currency.Currency.PayRoundDecimal;
                builder.OpenElement(63, "p");
                builder.AddMarkupContent(64, "Расход валюты с ");
                builder.AddContent(65, Currency.OutFlowSum.Begin.ToString(DateFormat));
                builder.AddMarkupContent(66, " по ");
                builder.AddContent(67, Currency.OutFlowSum.End.ToString(DateFormat));
                builder.CloseElement();
                builder.AddMarkupContent(68, "\n");
                builder.OpenElement(69, "table");
                builder.AddAttribute(70, "class", TableClass);
                builder.AddAttribute(71, "style", "width:100%");
                builder.OpenElement(72, "thead");
                builder.AddAttribute(73, "class", "text-center");
                builder.OpenElement(74, "tr");
                builder.AddMarkupContent(75, "<th>Получили валюту</th>");
                if (ShowAverageSum)
                    builder.AddMarkupContent(76, "<th title=\"Средняя сумма операции обмена\">За обмен</th>");
                builder.AddMarkupContent(77, "<th>Объём</th>\n");
                builder.AddMarkupContent(78, "<th>%</th>\n");
                builder.AddMarkupContent(79, "<th>+%</th>\n");
                // These two headers exist only in the outflow table and are filled from
                // CoursePosition and LiderProfit in each row.
                builder.AddMarkupContent(80, "<th>##</th>\n");
                builder.AddMarkupContent(81, "<th>+1%</th>");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(82, "\n");
                builder.OpenElement(83, "tbody");
                builder.OpenElement(84, "tr");
                builder.AddAttribute(85, "role", "row");
                builder.AddAttribute(86, "class", "odd");
                builder.AddMarkupContent(87, "<td>Всего</td>");
                if (ShowAverageSum)
                {
                    builder.OpenElement(88, "td");
                    builder.AddAttribute(89, "class", "text-right");
                    builder.AddContent(90, Currency.OutFlowSum.AverageSum.ToString(payFormat));
                    builder.CloseElement();
                }
                builder.OpenElement(91, "td");
                builder.AddAttribute(92, "class", "text-right");
                builder.AddContent(93, Currency.OutFlowSum.Sum.ToString(payFormat));
                builder.CloseElement();
                builder.AddMarkupContent(94, "\n");
                builder.OpenElement(95, "td");
                builder.AddAttribute(96, "class", "text-right");
                builder.AddContent(97, Currency.OutFlowSum.Percept.ToString("F2"));
                builder.CloseElement();
                builder.AddMarkupContent(98, "\n");
                builder.OpenElement(99, "td");
                builder.AddAttribute(100, "class", "text-right");
                builder.AddContent(101, (Currency.OutFlowSum.Profit * 100m).ToString("F2"));
                builder.CloseElement();
                // Two empty cells pad the totals row under the outflow-only columns, which have no
                // total.
                builder.AddMarkupContent(102, "\n<td></td>\n<td></td>");
                builder.CloseElement();

                var odd = false;
                foreach (CurrencyFlow flow in Currency.OutFlow)
                {
                    builder.OpenElement(103, "tr");
                    builder.AddAttribute(104, "role", "row");
                    // Highlighting here checks InCurrencyID, because in outflow rows the
                    // counterpart is the currency that was received.
                    builder.AddAttribute(105, "class", (odd ? "odd" : "even") + (flow.InCurrencyID == Selected ? " actual" : ""));
                    builder.OpenElement(106, "td");
                    if (flow.InCurrency is not null)
                    {
                        if (flow.CourseID == null)
                            builder.AddContent(107, flow.InCurrency.PaySystem?.SmallName + " : " + flow.InCurrency.SmallName);
                        else
                            builder.AddContent(108, ObjectLinkExt.HLink(new ObjectLink(ObjectLinkTypes.Course, flow.CourseID.ToString()),
                                $"[{flow.InCurrency.PaySystem?.SmallName}:{flow.InCurrency.SmallName}]"));
                    }
                    builder.CloseElement();
                    if (ShowAverageSum)
                    {
                        builder.OpenElement(109, "td");
                        builder.AddAttribute(110, "class", "text-right");
                        builder.AddContent(111, flow.AverageSum.ToString(payFormat));
                        builder.CloseElement();
                    }
                    builder.OpenElement(112, "td");
                    builder.AddAttribute(113, "class", "text-right");
                    builder.AddContent(114, flow.Sum.ToString(payFormat));
                    builder.CloseElement();
                    builder.AddMarkupContent(115, "\n");
                    builder.OpenElement(116, "td");
                    builder.AddAttribute(117, "class", "text-right");
                    builder.AddContent(118, flow.Percept.ToString("F2"));
                    builder.CloseElement();
                    builder.AddMarkupContent(119, "\n");
                    builder.OpenElement(120, "td");
                    builder.AddAttribute(121, "class", "text-right");
                    builder.AddContent(122, (flow.Profit * 100m).ToString("F2"));
                    builder.CloseElement();
                    builder.AddMarkupContent(123, "\n");
                    builder.OpenElement(124, "td");
                    builder.AddAttribute(125, "class", "text-right");
                    // Added as a raw value, so the renderer formats it without the fixed-point
                    // pattern used for sums.
                    builder.AddContent(126, flow.CoursePosition);
                    builder.CloseElement();
                    builder.AddMarkupContent(127, "\n");
                    builder.OpenElement(128, "td");
                    builder.AddAttribute(129, "class", "text-right");
                    // Scaled by 100 like Profit, so a fraction of 0.01 prints as 1.00.
                    builder.AddContent(130, (flow.LiderProfit * 100m).ToString("F2"));
                    builder.CloseElement();
                    builder.CloseElement();
                    odd = !odd;
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(131, "<span>Операций по расходу нет.</span>");
            }
            // Closes the outflow div; no newline markup follows, because nothing is rendered after
            // it.
            builder.CloseElement();
        }
    }
}
