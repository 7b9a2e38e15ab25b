/*
 * Shows a Blazor page at /currencies with a table of currencies and their reserves, which it keeps
 * current by polling the repository. OnInitialized starts a PageRefresh that calls refresh. Each
 * refresh loads settings if needed, fetches the currencies and computes the reserve total used for
 * the percent column. It then stores the sorted list in LocalStorage and re-renders.
 * BuildRenderTree reads that list together with the toggle fields showPercept and deltaPercept.
 * Row and cell clicks navigate to other pages, and setBalanceDirect bumps the shared iteration
 * counter so that a poll still in flight drops its result.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using templates;

using shared;
using manager.client.Templates;
using manager.client.Shared;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace manager.client.Pages;

[Route("/currencies")]
public partial class CurrenciesPage : ComponentBase, IDisposable
{

    /// <summary>
    /// Set by a row click just before navigating. The render compares its Currency ID with each
    /// row's to add the " selected" class.
    /// </summary>
    CurInfo? Selected { get; set; } = null;
    /// <summary>
    /// When true, the reserve-value column shows each currency's share of allReserves in percent.
    /// When false, it shows the reserve valued in the display base currency. Flipped by
    /// basePriceClick from the column header.
    /// </summary>
    bool showPercept = true;
    /// <summary>
    /// When false, the change column shows the absolute change, price difference times reserve.
    /// When true, it shows the percent change of Price against HistoryPrice. Flipped by deltaClick
    /// from the column header.
    /// </summary>
    bool deltaPercept = false;

    /// <summary>
    /// Reads and writes the injected storage instead of a field, so the list refresh assigns lives
    /// in LocalStorage. While it is null, the table shows only the loading row.
    /// </summary>
    List<CurInfo> Currencies
    {
        get { return storage.Currencies; }
        set { storage.Currencies = value; }
    }

    [Inject] private LocalStorage storage { get; set; } = default!;
    [Inject] private IManagerRepository repository { get; set; } = default!;
    [Inject] NavigationManager UriHelper { get; set; } = default!;

    /// <summary>
    /// Created in OnInitialized and disposed in Dispose, which stops the polling.
    /// </summary>
    private PageRefresh refresher = default!;
    /// <summary>
    /// Request counter shared by refresh and setBalanceDirect. A refresh whose number has been
    /// overtaken by the time its fetch returns throws its data away.
    /// </summary>
    int iteration = 0;

    /// <summary>
    /// Sum of ReserveAll * Price over currencies without a BaseCurrencyID, computed in refresh. It
    /// starts at 1 and is reset to 1 instead of 0, so the percent division in the render never
    /// divides by zero.
    /// </summary>
    decimal allReserves = 1;

    /// <summary>
    /// Wraps the table in PageTemplate with a title and one action button. The sequence numbers
    /// passed to the builder must stay unique and fixed for each position, because Blazor's diffing
    /// matches elements by them.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<manager.client.Templates.PageTemplate>(0);
        __builder.AddComponentParameter(1, "TitleText", "Валюты и резервы");
        __builder.AddAttribute(2, "Actions", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenComponent<DevExpress.Blazor.DxButton>(3);
            __builder2.AddComponentParameter(4, "Text", "Оценка");
            // Clicking the button passes "coursechain" to repository.Go.
            __builder2.AddComponentParameter(5, "Click", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Action(() => repository.Go("coursechain")))));
            __builder2.CloseComponent();
        }
        ));
        __builder.AddAttribute(6, "Content", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenElement(7, "table");
            __builder2.AddAttribute(8, "id", "CurrenciesListTable");
            __builder2.AddAttribute(9, "class", "table table-striped table-bordered selectable");
            __builder2.AddAttribute(10, "style", "width:100%");
            __builder2.OpenElement(11, "thead");
            __builder2.OpenElement(12, "tr");
            __builder2.AddAttribute(13, "class", "small");
            __builder2.AddMarkupContent(14, "<th>Активность</th>\n                    ");
            __builder2.AddMarkupContent(15, "<th class=\"sum\">Оценка </th>\n                    ");
            __builder2.OpenElement(16, "th");
            __builder2.AddAttribute(17, "class", "sum");
            __builder2.AddAttribute(18, "style", "cursor:pointer");
            __builder2.AddAttribute(19, "title", "Процент увеличени стоимости");
            // Because the handler is an EventCallback on this component, Blazor re-renders after
            // deltaClick runs, and the header label switches to show the new mode.
            __builder2.AddAttribute(20, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Action(deltaClick)));
            __builder2.AddContent(21, deltaPercept ? "+%-" : "+Сумма-");
            __builder2.CloseElement();
            __builder2.AddMarkupContent(22, "\n                    ");
            __builder2.AddMarkupContent(23, "<th class=\"sum\">Себестоимость</th>\n                    ");
            __builder2.AddMarkupContent(24, "<th>Валюта</th>\n                    ");
            __builder2.AddMarkupContent(25, "<th class=\"sum\">Резерв</th>\n                    ");
            __builder2.OpenElement(26, "th");
            __builder2.AddAttribute(27, "class", "sum");
            __builder2.AddAttribute(28, "style", "cursor:pointer");
            // Same pattern as the change header: basePriceClick flips showPercept, and the
            // automatic re-render updates both the label and the column.
            __builder2.AddAttribute(29, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Action(basePriceClick)));
            __builder2.AddContent(30, showPercept ? "В процентах" : "В базовой");
            __builder2.CloseElement();
            __builder2.AddMarkupContent(31, "\n                    ");
            __builder2.AddMarkupContent(32, "<th class=\"sum\">Статус прием</th>\n                    ");
            __builder2.AddMarkupContent(33, "<th class=\"sum\">Статус отдача</th>\n                    ");
            __builder2.AddMarkupContent(34, "<th class>Слив/набор</th>");
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(35, "\n            ");
            __builder2.OpenElement(36, "tbody");
            // Until refresh has stored a list and settings exist, which includes the first render,
            // one loading cell spans all ten columns.
            if ((Currencies == null || storage?.Settings == null))
            {
                __builder2.OpenElement(37, "tr");
                __builder2.OpenElement(38, "td");
                __builder2.AddAttribute(39, "colspan", "10");
                __builder2.OpenComponent<manager.client.Shared.Loading>(40);
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.CloseElement();
            }
            else
            {
                // Counts rendered rows starting at 1 to choose the odd and even classes. Null
                // entries are skipped without advancing it, so the striping keeps alternating.
                int icur = 1;
                foreach (var currency in Currencies)
                {
                    if (currency != null)
                    {
                        // Divisor that converts prices into the display base currency. It is 1
                        // when DisplayBaseCurrencyPrice is null or not positive (`is not > 0` also
                        // matches null), or when the row is priced in the display base itself.
                        // Example: Price 180 with a base price of 90 gives cost 2.
                        decimal adj = storage.Settings.DisplayBaseCurrencyPrice is not > 0 ||
                                      currency.PriceCurrency.ID == storage.Settings.DisplayBaseCurrency.ID
                            ? 1
                            : storage.Settings.DisplayBaseCurrencyPrice.Value;
                        // A missing price counts as 0, which later sends the cell down the
                        // direct-display branch and shows a zero amount.
                        decimal cost = (currency.Price ?? 0) / adj;
                        decimal hcost = (currency.HistoryPrice ?? 0) / adj;


                        // Multiplication binds tighter than ??, so this is (ReserveAll * Price) ??
                        // 0. The value stays in price units without adj, which is how allReserves
                        // is summed too.
                        var reserve = currency.ReserveAll * currency.Price ?? 0;

                        // Example: a reserve of 250 against allReserves of 1000 gives 25.00. Rows
                        // with a BaseCurrencyID are left out of the total but still get a percent.
                        var percept = Math.Round(reserve / allReserves * 100, 2);

                        decimal delta = 0;
                        // A delta is computed only when both prices are positive. Otherwise it
                        // stays 0 and the change column gets an empty cell.
                        if ((currency.HistoryPrice ?? 0) > 0 && (currency.Price ?? 0) > 0)
                        {
                            if (!deltaPercept)
                            {
                                decimal apiece = currency.Price!.Value;
                                decimal historyPiece = currency.HistoryPrice!.Value;
                                // Example: Price 12, HistoryPrice 10, ReserveAll 5 gives 10.00 in
                                // price units. The render later divides it by adj.
                                delta = Math.Round((apiece - historyPiece) * currency.ReserveAll, 2);
                            }
                            else
                            {
                                decimal endPrice = currency?.Price ?? 0;
                                decimal startPrice = currency?.HistoryPrice ?? 1;
                                // Example: 12 / 10 - 1 = 0.2, which gives 20.00 percent.
                                delta = Math.Round((endPrice / startPrice - 1) * 100, 2);
                            }
                        }


                        __builder2.OpenElement(41, "tr");
                        __builder2.AddAttribute(42, "role", "row");
                        // The row classes combine odd or even from icur, " selected" when the row
                        // matches Selected, and report-line. The null-forgiving access assumes
                        // every entry has a Currency.
                        __builder2.AddAttribute(43, "class", $"{(icur % 2 == 0 ? "even" : "odd")}{(currency!.Currency!.ID == Selected?.Currency?.ID ? " selected" : string.Empty)} report-line");
                        // The lambda captures this loop iteration's currency, so each row passes
                        // its own entry to OnCurrencyClick.
                        __builder2.AddAttribute(44, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Action(() => OnCurrencyClick(currency))));
                        __builder2.OpenElement(45, "td");
                        __builder2.OpenElement(46, "span");
                        __builder2.AddAttribute(47, "class", "text-primary mr-3");
                        __builder2.AddAttribute(48, "title", "Активных на прием счетов");
                        __builder2.OpenElement(49, "input");
                        __builder2.AddAttribute(50, "title", "Прием");
                        __builder2.AddAttribute(51, "type", "checkbox");
                        __builder2.AddAttribute(52, "disabled", true);
                        // The checkboxes are disabled and only display the InActive and OutActive
                        // flags, each next to its account count.
                        __builder2.AddAttribute(53, "checked", currency.Currency.InActive);
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(54, "\n                                    ");
                        __builder2.OpenElement(55, "span");
                        __builder2.AddContent(56, currency.InAccounts);
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(57, "\n                                ");
                        __builder2.OpenElement(58, "span");
                        __builder2.AddAttribute(59, "title", "Активных на отправку счетов");
                        __builder2.OpenElement(60, "input");
                        __builder2.AddAttribute(61, "title", "Отправка");
                        __builder2.AddAttribute(62, "type", "checkbox");
                        __builder2.AddAttribute(63, "disabled", true);
                        __builder2.AddAttribute(64, "checked", currency.Currency.OutActive);
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(65, "\n                                    ");
                        __builder2.OpenElement(66, "span");
                        __builder2.AddContent(67, currency.OutAccounts);
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        // A cost of 1 or more, or exactly 0, is shown directly in the display
                        // base currency (a zero without one shows bare). Smaller positive values,
                        // and any cost while no display base currency is set, take the else
                        // branch and show the inverse.
                        if ((cost >= 1 && storage?.Settings?.DisplayBaseCurrency != null) || cost == 0)
                        {
                            __builder2.OpenElement(68, "td");
                            // The cost cell is bold when the current price is above the history
                            // price. The history column uses the opposite test.
                            __builder2.AddAttribute(69, "class", "sum " + ((currency.Price ?? 0) > (currency.HistoryPrice ?? 0) ? "font-weight-bold" : ""));
                            __builder2.AddContent(70, MoneyHtml.Html(new Money(cost, storage.Settings.DisplayBaseCurrency!)));
                            __builder2.CloseElement();
                        }
                        else
                        {
                            __builder2.OpenElement(71, "td");
                            __builder2.AddAttribute(72, "class", (currency.Price ?? 0) > (currency.HistoryPrice ?? 0) ? "font-weight-bold" : "");
                            __builder2.OpenElement(73, "span");
                            __builder2.AddAttribute(74, "class", "d-flex flex-fill justify-content-between");
                            // Shows the amount 1 / cost in the row's own currency, followed by a
                            // muted suffix. Example: cost 0.25 shows 4.
                            __builder2.AddContent(75, MoneyHtml.Html(new Money(1 / cost, currency.Currency!)));
                            __builder2.AddMarkupContent(76, "\n                                        ");
                            __builder2.AddMarkupContent(77, "<span class=\"text-muted\">к 1</span>");
                            __builder2.CloseElement();
                            __builder2.CloseElement();
                        }
                        // Green for a positive change and red for a negative one. A zero change
                        // still emits an empty td so the columns stay aligned.
                        if (delta != 0)
                        {
                            __builder2.OpenElement(78, "td");
                            __builder2.AddAttribute(79, "class", delta > 0 ? "text-success" : "text-danger");
                            if (deltaPercept)
                                __builder2.AddContent(80, delta);
                            else
                            {
                                // The absolute delta is held in price terms and converted to
                                // the display base by the same divisor as the cost columns. With
                                // no positive base price, the cell stays empty.
                                if (storage.Settings.DisplayBaseCurrencyPrice > 0)
                                    __builder2.AddContent(81, MoneyHtml.Html(new Money(delta / adj, storage.Settings.DisplayBaseCurrency!), MoneyFormatVariants.Pay));
                            }

                            __builder2.CloseElement();
                        }
                        else
                        {
                            __builder2.AddMarkupContent(82, "<td></td>");
                        }
                        // The history-price column uses the same direct-or-inverse rule as the
                        // cost column, applied to hcost.
                        if ((hcost >= 1 && storage?.Settings?.DisplayBaseCurrency != null) || hcost == 0)
                        {
                            __builder2.OpenElement(83, "td");
                            // Stopping propagation keeps the row's onclick from also firing.
                            // Without it, a click here would navigate to the price history and to
                            // the currency page.
                            __builder2.AddEventStopPropagationAttribute(84, "onclick", true);
                            __builder2.AddAttribute(85, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Action(() => priceHistory(currency.Currency.ID))));
                            __builder2.AddAttribute(86, "class", "sum " + ((currency.Price ?? 0) < (currency.HistoryPrice ?? 0) ? "font-weight-bold" : ""));
                            __builder2.AddContent(87, MoneyHtml.Html(new Money(hcost, storage.Settings.DisplayBaseCurrency!)));
                            __builder2.CloseElement();
                        }
                        else
                        {
                            __builder2.OpenElement(88, "td");
                            __builder2.AddEventStopPropagationAttribute(89, "onclick", true);
                            __builder2.AddAttribute(90, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Action(() => priceHistory(currency.Currency.ID))));
                            __builder2.AddAttribute(91, "class", (currency.Price ?? 0) < (currency.HistoryPrice ?? 0) ? "font-weight-bold" : "");
                            __builder2.OpenElement(92, "span");
                            __builder2.AddAttribute(93, "class", "d-flex flex-fill justify-content-between");
                            __builder2.AddContent(94, MoneyHtml.Html(new Money(1 / hcost, currency.Currency!)));
                            __builder2.AddMarkupContent(95, "\n                                        ");
                            __builder2.AddMarkupContent(96, "<span class=\"text-muted\">к 1</span>");
                            __builder2.CloseElement();
                            __builder2.CloseElement();
                        }


                        __builder2.OpenElement(97, "td");
                        __builder2.OpenComponent<manager.client.Shared.CurImg>(98);
                        __builder2.AddAttribute(99, "Class", "cur-icon mr-2");
                        __builder2.AddAttribute(100, "Currency", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(currency.Currency));
                        __builder2.CloseComponent();
                        __builder2.AddMarkupContent(101, "\n                                ");
                        __builder2.OpenElement(102, "strong");
                        __builder2.AddContent(103, currency.Currency!.AdminName);
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(104, "\n                            ");
                        __builder2.OpenElement(105, "td");
                        __builder2.AddAttribute(106, "class", "sum");
                        // The reserve amount is shown in the row's own currency, not converted.
                        __builder2.AddContent(107, MoneyHtml.Html(new Money(currency.ReserveAll, currency.Currency!), MoneyFormatVariants.Pay));
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(108, "\n                            ");
                        __builder2.OpenElement(109, "td");
                        __builder2.AddAttribute(110, "class", "sum");
                        // In percent mode, shares of 10 percent or more are rendered in strong.
                        if (showPercept)
                        {
                            if (percept < 10)
                            {
                                __builder2.OpenElement(111, "span");
                                __builder2.AddContent(112, percept);
                                __builder2.AddContent(113, " %");
                                __builder2.CloseElement();
                            }
                            else
                            {
                                __builder2.OpenElement(114, "strong");
                                __builder2.AddContent(115, percept);
                                __builder2.AddContent(116, " %");
                                __builder2.CloseElement();
                            }
                        }
                        else
                        {
                            // Here the reserve is valued as ReserveAll * cost, which is already
                            // converted by adj into the display base currency.
                            __builder2.AddContent(117, MoneyHtml.Html(new Money(currency.ReserveAll * cost, storage.Settings.DisplayBaseCurrency!), MoneyFormatVariants.Pay));
                        }

                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(118, "\n                            ");
                        __builder2.OpenElement(119, "td");
                        __builder2.AddAttribute(120, "class", "sum");
                        // Passes ReserveReceive as a percent of OverBalance to ReserveStateHtml,
                        // dividing by 1 when OverBalance is missing or not positive. Example: 50
                        // against an OverBalance of 200 gives 25. The int cast truncates any
                        // fraction.
                        __builder2.AddContent(121, ReserveStateHtml.Html(currency.ReserveStateReceive, (int)(currency.ReserveReceive * 100 / ((currency.Currency?.OverBalance ?? 0) > 0 ? currency.Currency?.OverBalance : 1))));
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(122, "\n                            ");
                        __builder2.OpenElement(123, "td");
                        __builder2.AddAttribute(124, "class", "sum");
                        // Same calculation for the sending side, using ReserveSend.
                        __builder2.AddContent(125, ReserveStateHtml.Html(currency.ReserveStateSend, (int)(currency.ReserveSend * 100 / ((currency.Currency?.OverBalance ?? 0) > 0 ? currency.Currency?.OverBalance : 1))));
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(126, "\n                            ");
                        __builder2.OpenElement(127, "td");
                        __builder2.AddAttribute(128, "class", "p-1");
                        // The child component gets the row's CurInfo and reports a selection
                        // through setBalanceDirect.
                        __builder2.OpenComponent<manager.client.Shared.CurrencyBuySaleSettings>(129);
                        __builder2.AddComponentParameter(130, "Currency", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(currency));
                        __builder2.AddComponentParameter(131, "OnSelect", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Func<shared.CurInfo, System.Threading.Tasks.Task>>(setBalanceDirect));
                        __builder2.CloseComponent();

                        // DateTime.MinValue stands for no recorded toggle, and then no time is
                        // shown. Otherwise the elapsed time is printed as whole hours, which can
                        // exceed 24, and minutes. Example: 26 h 5 min shows 26:05.
                        if (currency.Currency.LastDirectToggle != DateTime.MinValue)
                        {
                            TimeSpan from = templates.Time.Now - currency.Currency.LastDirectToggle;
                            __builder2.OpenElement(132, "span");
                            __builder2.AddAttribute(133, "class", "ml-2 " + toggleReasonClass(currency.Currency.ReasonDirectToggle));
                            __builder2.AddContent(134, Math.Floor(from.TotalHours).ToString("00"));
                            __builder2.AddContent(135, ":");
                            __builder2.AddContent(136, from.Minutes.ToString("00"));
                            __builder2.CloseElement();
                        }
                        
                        
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        // Advanced only after a row has actually been emitted.
                        icur++;
                    }
                }
            }
            __builder2.CloseElement();
            __builder2.CloseElement();
        }
        ));
        __builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // Starts the polling with refresh as the callback and 3000 as the period. The returned
        // handle is kept so Dispose can stop it.
        refresher = PageRefresh.Run(refresh, 3000);
    }


    private async Task refresh()
    {
        try
        {
            
            // Settings are loaded lazily here whenever no display base currency is known. The
            // render waits for Settings before it shows any rows.
            if (storage?.Settings?.DisplayBaseCurrency is null)
            {
                await storage!.UpdateSettings();
            }

            // Takes this call's number before the await, so later calls or setBalanceDirect can
            // overtake it.
            int iter = ++iteration;

            var currencies = await repository.GetActualCurrencies();

            // Drops stale data. Example: this call takes 5, setBalanceDirect raises the counter to
            // 6 while the fetch runs, and 5 < 6 returns. This keeps the call from overwriting the
            // table with data fetched before the change.
            if (iter < iteration) return;

            // Only currencies without a BaseCurrencyID add to the total that the percent column
            // divides by.
            allReserves = currencies.Where(c => !c.Currency.BaseCurrencyID.HasValue).Sum(c => c.ReserveAll * c.Price ?? 0);
            allReserves = allReserves == 0 ? 1 : allReserves;

            // Sorting by SortOrder and then by ID keeps rows with equal SortOrder in a fixed order
            // from one poll to the next.
            Currencies = currencies
                .OrderBy(c => c.Currency.SortOrder)
                .ThenBy(c => c.Currency.ID) 
                .ToList();
            // Needed because refresh runs from the refresher and not from a component event, so
            // Blazor would not re-render on its own.
            StateHasChanged();
        }
        catch (Exception ex)
        {
            // Failures are only written to the console. The last stored list and allReserves stay
            // as they were.
            Console.WriteLine("Currencies refresh error " + ex.Message);
        }
    }

    /// <summary>
    /// Records the selection and navigates to the currency's page using its ID.
    /// </summary>
    void OnCurrencyClick(CurInfo currency)
    {
        Selected = currency;
        UriHelper.NavigateTo($"/currency/{Selected?.Currency?.ID}");
    }

    void basePriceClick()
    {
        showPercept = !showPercept;
    }


    void deltaClick()
    {
        deltaPercept = !deltaPercept;
    }

    async Task setBalanceDirect(CurInfo info)
    {
        // Bumping the counter first makes any refresh still waiting on its fetch discard its
        // result. Only then are the currency ID and its BalanceDirect sent.
        iteration++;
        await repository.CurrencySetBalanceDirect(info!.Currency!.ID, info.Currency.BalanceDirect);
    }

    /// <summary>
    /// Opened from the history-price cell, which stops propagation so the row navigation does not
    /// also run.
    /// </summary>
    void priceHistory(CurrencyIds id)
    {
        UriHelper.NavigateTo($"/pricehistory/{id}");
    }

    public void Dispose()
    {
        // The null check covers the case where Dispose runs before OnInitialized has created the
        // refresher.
        refresher?.Dispose();
    }

    /// <summary>
    /// Maps the toggle reason to a text colour: positive gives text-dark, zero gives text-primary
    /// and negative gives text-info.
    /// </summary>
    string toggleReasonClass(int reason)
    {
        if (reason > 0) return "text-dark";
        if (reason == 0) return "text-primary";
        return "text-info";
    }
}
