/*
 * Shows a DevExpress popup with the detail rows behind one figure of an investment report. A
 * caller passes Open a url and the figure's bracketed value. Open resets the shared fields, reads
 * the report type from the url, shows the popup with a loading row, then asks the repository for
 * the rows and stores them in Expenses or RefCounts. BuildRenderTree hands renderHeader and
 * renderBody to the popup, and renderBody picks a table by the same type string, so Open must set
 * type, the lists and the totals together. A counter drops replies from an older Open call that
 * finish after a newer one has started.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using shared;
using templates;

namespace manager.client.Shared
{
    public class InvestReportDetails : ComponentBase
    {
        /// <summary>
        /// Rows for both "dayexpenses" and "referralsperiod". Null means the rows are still
        /// loading, and the table then shows the Loading row.
        /// </summary>
        private System.Collections.Generic.List<AccrualDividend> Expenses = null;
        /// <summary>
        /// Rows for the three "onref" types. Null likewise means the rows are still loading.
        /// </summary>
        private System.Collections.Generic.List<OnRefDetailLine> RefCounts = null;
        /// <summary>
        /// List total as reported by the server in the response's Raw value. The header shows it
        /// only when it is above zero.
        /// </summary>
        private decimal sumList = decimal.Zero;
        /// <summary>
        /// Figure from the clicked report cell, parsed from the extent passed to Open. The header
        /// shows it as the report sum for the two money types.
        /// </summary>
        private decimal sumCell = decimal.Zero;
        /// <summary>
        /// Count from the clicked cell for the "onref" types. It is shown as the header total and
        /// divides the percent columns, so a value of 0 keeps the loading row instead of the data
        /// rows.
        /// </summary>
        private int countCell = 0;
        /// <summary>
        /// Period text taken from the response Description and shown after the title.
        /// </summary>
        private string period = "";
        private string title = "";
        /// <summary>
        /// Second url segment chosen in Open. It selects both the header layout and the body table.
        /// </summary>
        private string type = "";
        private string width = "";
        /// <summary>
        /// Generation counter. Each Open call bumps it, so a late reply can tell that a newer call
        /// has started.
        /// </summary>
        private int iteration = 0;
        /// <summary>
        /// Popup visibility. Open sets it, and the popup writes it back through VisibleChanged when
        /// the user closes it.
        /// </summary>
        private bool visible;

        [Inject] private LocalStorage storage { get; set; }
        [Inject] private IManagerRepository repository { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DxPopup>(0);
            builder.AddComponentParameter(1, "CssClass", "big-popup");
            builder.AddComponentParameter(2, "ShowHeader", true);
            builder.AddComponentParameter(3, "Visible", visible);
            // Writing the popup's own visibility changes back keeps the next render from reopening
            // a popup the user closed.
            builder.AddComponentParameter(4, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) => visible = value));
            // Both templates ignore the popup context and reuse renderHeader and renderBody as
            // fragments, so they read the current fields on each render.
            builder.AddComponentParameter(5, "HeaderContentTemplate", (RenderFragment<IPopupElementInfo>)(popupContext => renderHeader));
            builder.AddComponentParameter(6, "BodyContentTemplate", (RenderFragment<IPopupElementInfo>)(popupContext => renderBody));
            builder.CloseComponent();
        }

        private void renderHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "span");
            builder.AddContent(1, title);
            builder.AddContent(2, " ");
            builder.AddContent(3, period);
            builder.CloseElement();
            builder.AddMarkupContent(4, "<br>");
            // The money reports show sums here, while the count types show a total count instead.
            if (type == "dayexpenses" || type == "referralsperiod")
            {
                builder.OpenElement(5, "span");
                builder.AddAttribute(6, "class");
                builder.AddMarkupContent(7, "Сумма в отчете: ");
                // The cell figure is shown in the base display currency taken from the user's
                // settings.
                builder.AddContent(8, MoneyHtml.Html(storage.DisplaySum(sumCell, storage.Settings.DisplayBaseCurrency), MoneyFormatVariants.Pay, true));
                builder.CloseElement();
                // The list total appears only once it is loaded and positive. Open resets it to
                // zero, so it stays hidden while loading and after a failed load.
                if (sumList > decimal.Zero)
                {
                    builder.OpenElement(9, "span");
                    builder.AddAttribute(10, "class", "ml-2");
                    builder.AddMarkupContent(11, "по списку: ");
                    builder.AddContent(12, MoneyHtml.Html(storage.DisplaySum(sumList), MoneyFormatVariants.Pay, true));
                    builder.CloseElement();
                }
            }
            else
            {
                builder.OpenElement(13, "span");
                builder.AddAttribute(14, "class");
                builder.AddMarkupContent(15, "Всего: ");
                builder.AddContent(16, countCell);
                builder.CloseElement();
            }
        }

        private void renderBody(RenderTreeBuilder builder)
        {
            // Any type not listed here renders an empty body.
            switch (type)
            {
                case "dayexpenses":
                    renderExpenses(builder);
                    break;
                case "onrefperiod":
                    renderRefCounts(builder);
                    break;
                case "onrefcreatedperiod":
                case "onrefsuccessperiod":
                    renderRefExchanges(builder);
                    break;
                case "referralsperiod":
                    renderReferrals(builder);
                    break;
            }
        }

        private void renderLoadingRow(RenderTreeBuilder builder, string colspan)
        {
            builder.OpenElement(0, "tr");
            builder.OpenElement(1, "td");
            builder.AddAttribute(2, "colspan", colspan);
            builder.OpenComponent<Loading>(3);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void renderExpenses(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "table");
            builder.AddAttribute(1, "class", "table");
            builder.AddMarkupContent(2, "<tr><th>Время</th><th>Сумма</th><th>Оценка</th><th>Описание</th></tr>");
            builder.OpenElement(3, "tbody");
            if (Expenses == null)
            {
                // A region gives the helper's own sequence numbers, which start at 0, a separate
                // scope so they don't clash with this method's numbers.
                builder.OpenRegion(4);
                renderLoadingRow(builder, "4");
                builder.CloseRegion();
            }
            else
            {
                foreach (var e in Expenses)
                {
                    builder.OpenElement(5, "tr");
                    builder.OpenElement(6, "td");
                    builder.AddContent(7, XDateTime.View(e.Stamp, null));
                    builder.CloseElement();
                    builder.OpenElement(8, "td");
                    // The sum column passes each entry's own currency to DisplaySum.
                    builder.AddContent(9, MoneyHtml.Html(storage.DisplaySum(e.Sum, e.Currency), MoneyFormatVariants.Pay, true));
                    builder.CloseElement();
                    builder.OpenElement(10, "td");
                    // For Dividend entries the estimate column shows InSum, and for other entries
                    // it repeats Sum. In both cases DisplaySum gets no currency argument.
                    builder.AddContent(11, MoneyHtml.Html(storage.DisplaySum(e.Type == AccrualTypes.Dividend ? e.InSum : e.Sum), MoneyFormatVariants.Pay, true));
                    builder.CloseElement();
                    builder.OpenElement(12, "td");
                    builder.AddContent(13, e.Sets.Name);
                    builder.AddContent(14, " - ");
                    builder.AddContent(15, e.Description);
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        private void renderRefCounts(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "table");
            builder.AddAttribute(1, "class", "table");
            builder.AddMarkupContent(2, "<tr><th>Реферал</th><th class=\"text-right\">Переходов</th><th class=\"text-right\">Процент</th></tr>");
            builder.OpenElement(3, "tbody");
            // Data rows need countCell above zero as well as a loaded list, because countCell is
            // the divisor of the percent column. A zero count keeps the loading row.
            if (RefCounts == null || countCell == 0)
            {
                builder.OpenRegion(4);
                renderLoadingRow(builder, "3");
                builder.CloseRegion();
            }
            else
            {
                foreach (var line in RefCounts)
                {
                    builder.OpenElement(5, "tr");
                    builder.OpenElement(6, "td");
                    builder.AddContent(7, line.RefName);
                    builder.CloseElement();
                    builder.OpenElement(8, "td");
                    builder.AddAttribute(9, "class", "text-right");
                    builder.AddContent(10, line.Count);
                    builder.CloseElement();
                    builder.OpenElement(11, "td");
                    builder.AddAttribute(12, "class", "text-right");
                    // Share of this referral in the cell total: for example, 15 visits against a
                    // countCell of 60 gives "25.00". The decimal cast keeps the fraction that
                    // integer division would drop.
                    builder.AddContent(13, ((decimal)line.Count * 100 / countCell).ToString("F2"));
                    builder.AddContent(14, " %");
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        private void renderRefExchanges(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "table");
            builder.AddAttribute(1, "class", "table");
            builder.AddMarkupContent(2, "<tr><th>Реферал</th><th class=\"text-right\">Обменов</th><th class=\"text-right\">Сумма</th><th class=\"text-right\">Процент</th><th class=\"text-right\">% от переходов</th></tr>");
            builder.OpenElement(3, "tbody");
            // Same guard as the visits table, since countCell divides the percent column below.
            if (RefCounts == null || countCell == 0)
            {
                builder.OpenRegion(4);
                renderLoadingRow(builder, "4");
                builder.CloseRegion();
            }
            else
            {
                foreach (var line in RefCounts)
                {
                    builder.OpenElement(5, "tr");
                    builder.OpenElement(6, "td");
                    builder.AddContent(7, line.RefName);
                    builder.CloseElement();
                    builder.OpenElement(8, "td");
                    builder.AddAttribute(9, "class", "text-right");
                    builder.AddContent(10, line.Count);
                    builder.CloseElement();
                    builder.OpenElement(11, "td");
                    builder.AddAttribute(12, "class", "text-right");
                    builder.AddContent(13, MoneyHtml.Html(storage.DisplaySum(line.Sum), MoneyFormatVariants.Pay, true));
                    builder.CloseElement();
                    builder.OpenElement(14, "td");
                    builder.AddAttribute(15, "class", "text-right");
                    // Share of this referral in all exchanges of the cell, computed the same way
                    // as in the visits table.
                    builder.AddContent(16, ((decimal)line.Count * 100 / countCell).ToString("F2"));
                    builder.AddContent(17, " %");
                    builder.CloseElement();
                    builder.OpenElement(18, "td");
                    builder.AddAttribute(19, "class", "text-right");
                    // Example: 3 exchanges from 60 visits gives "5.00 %". With no visits the cell
                    // stays empty.
                    if (line.OnRefCount != 0)
                    {
                        builder.AddContent(20, ((decimal)line.Count * 100 / line.OnRefCount).ToString("F2"));
                        builder.AddContent(21, " %");
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        private void renderReferrals(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "table");
            builder.AddAttribute(1, "class", "table");
            builder.AddMarkupContent(2, "<tr><th>Клиент</th><th>Сумма</th><th>Оценка</th></tr>");
            builder.OpenElement(3, "tbody");
            if (Expenses == null)
            {
                builder.OpenRegion(4);
                renderLoadingRow(builder, "3");
                builder.CloseRegion();
            }
            else
            {
                foreach (var s in Expenses)
                {
                    builder.OpenElement(5, "tr");
                    builder.OpenElement(6, "td");
                    // A client name that is blank or whitespace falls back to the owner's ID.
                    builder.AddContent(7, string.IsNullOrWhiteSpace(s.Owner.Name) ? s.Owner.ID.ToString() : s.Owner.Name);
                    builder.CloseElement();
                    builder.OpenElement(8, "td");
                    builder.AddContent(9, MoneyHtml.Html(storage.DisplaySum(s.Sum, s.Currency), MoneyFormatVariants.Pay, true));
                    builder.CloseElement();
                    builder.OpenElement(10, "td");
                    // The estimate column shows InSum, calling DisplaySum without a currency
                    // argument.
                    builder.AddContent(11, MoneyHtml.Html(storage.DisplaySum(s.InSum), MoneyFormatVariants.Pay, true));
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Expects a url whose second "/"-separated segment is the type and whose last segment is
        /// the key passed to the repository. For the known types it also expects an extent string
        /// holding a number, optionally wrapped in square brackets.
        /// </summary>
        public async Task Open(string url, object extent)
        {
            try
            {
                // iter fixes this call's generation. If another Open runs during the await,
                // iteration grows past iter and this call's reply is not stored.
                int iter = ++iteration;
                // Clearing the lists and totals first makes the popup show loading rows instead of
                // the previous report's data.
                period = "";
                Expenses = null;
                RefCounts = null;
                countCell = 0;
                sumList = decimal.Zero;

                // For example, "x/onrefperiod/k" splits into three parts, giving type
                // "onrefperiod" and key "k". A url with fewer than two parts throws, and the catch
                // below logs it.
                var parts = url.Split("/");
                type = parts[1];

                var stamp = parts.Last();
                // A url ending in "/" leaves an empty key. The fields stay cleared and the popup
                // is not opened.
                if (!string.IsNullOrWhiteSpace(stamp))
                {
                    switch (type)
                    {
                        case "dayexpenses":
                            title = "Прочие расходы";
                            // Brackets are stripped, so "[1250.5]" parses as 1250.5 under the
                            // current culture. A value that doesn't parse throws before the popup
                            // opens, and an extent that isn't a string fails the cast.
                            sumCell = decimal.Parse(((string)extent).Replace("[", "").Replace("]", ""));
                            width = "60%";
                            visible = true;
                            // Renders the open popup with its loading row before the request is
                            // awaited.
                            StateHasChanged();
                            var exp = await repository.DayExpenses(stamp);
                            // After a failed code or a superseded call, the reply is not stored
                            // and its code and description are logged instead.
                            if (exp.Code == 0 && iter >= iteration)
                            {
                                Expenses = exp.Value;
                                period = exp.Description;
                                // Raw is turned into text and parsed back as the list total.
                                sumList = decimal.Parse(exp.Raw.ToString());
                            }
                            else
                            {
                                Console.WriteLine($"Expenses load error {exp.Code} {exp.Description}");
                            }
                            break;
                        case "referralsperiod":
                            title = "Рефские выплаты";
                            sumCell = decimal.Parse(((string)extent).Replace("[", "").Replace("]", ""));
                            width = "50%";
                            visible = true;
                            StateHasChanged();
                            var recs = await repository.ReferralDetails(stamp);
                            if (recs.Code == 0 && iter >= iteration)
                            {
                                Expenses = recs.Value;
                                period = recs.Description;
                                sumList = decimal.Parse(recs.Raw.ToString());
                            }
                            else
                            {
                                Console.WriteLine($"Referrals load error {recs.Code} {recs.Description}");
                            }
                            break;
                        case "onrefperiod":
                            title = "Количество переходов по рефкам";
                            // The count types parse the cell as an integer, so "[42]" gives 42.
                            countCell = int.Parse(((string)extent).Replace("[", "").Replace("]", ""));
                            width = "45%";
                            visible = true;
                            StateHasChanged();
                            var cnts = await repository.OnRefDetails(stamp);
                            if (cnts.Code == 0 && iter >= iteration)
                            {
                                RefCounts = cnts.Value;
                                period = cnts.Description;
                            }
                            else
                            {
                                Console.WriteLine($"On refs load error {cnts.Code} {cnts.Description}");
                            }
                            break;
                        case "onrefcreatedperiod":
                            title = "Создано обменов по рефке";
                            countCell = int.Parse(((string)extent).Replace("[", "").Replace("]", ""));
                            width = "50%";
                            visible = true;
                            StateHasChanged();
                            var oncreates = await repository.OnRefCreatedDetails(stamp);
                            if (oncreates.Code == 0 && iter >= iteration)
                            {
                                RefCounts = oncreates.Value;
                                period = oncreates.Description;
                            }
                            else
                            {
                                Console.WriteLine($"On refs load error {oncreates.Code} {oncreates.Description}");
                            }
                            break;
                        case "onrefsuccessperiod":
                            title = "Выполнено обменов по рефке";
                            countCell = int.Parse(((string)extent).Replace("[", "").Replace("]", ""));
                            width = "50%";
                            visible = true;
                            StateHasChanged();
                            var onsuccess = await repository.OnRefSuccessDetails(stamp);
                            if (onsuccess.Code == 0 && iter >= iteration)
                            {
                                RefCounts = onsuccess.Value;
                                period = onsuccess.Description;
                            }
                            else
                            {
                                Console.WriteLine($"On refs load error {onsuccess.Code} {onsuccess.Description}");
                            }
                            break;
                    }
                    // Renders the loaded rows, or the cleared state after a failure. An unknown
                    // type also ends here, without setting visible.
                    StateHasChanged();
                }
            }
            catch (Exception ex)
            {
                // Parse, cast, index and repository errors all land here, and the popup keeps
                // whatever state was set before the throw.
                Console.WriteLine($"Details load error {ex.Message}{ex.StackTrace}");
            }            
        }
    }
}
