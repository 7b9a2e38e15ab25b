/*
 * Shows the exchanges the repository reports as active in a table and keeps it current by polling.
 * OnInitialized builds a PageRefresh with the refresh method and 5000 and starts it, and Dispose
 * releases it. Each refresh stores the sorted list in LocalStorage through the exchanges property,
 * and the render reads it back from there. Clicking a row opens /manage/{id}. A per-row button
 * either opens /authphoto/{id} or asks the repository to switch the exchange to Manual and then
 * opens it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using manager.client.Shared;
using manager.client.Templates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using shared;
using shared.csharp;

namespace manager.client.Pages;

[Route("/active")]
public class Active : ComponentBase, IDisposable
{
    #region Properties
    [Inject] private LocalStorage storage { get; set; }
    [Inject] private NavigationManager UriHelper { get; set; }
    [Inject] private IManagerRepository repository { get; set; }

    /// <summary>
    /// Backed by LocalStorage rather than a field, so a render before the first refresh shows
    /// whatever list was last stored there, or the placeholder row if it is null.
    /// </summary>
    private List<Exchange> exchanges
    {
        get => storage.ActiveExchanges;
        set => storage.ActiveExchanges = value;
    }
    #endregion

    private PageRefresh refresher;
    protected override void OnInitialized()
    {
        refresher = new PageRefresh(refresh, 5000);
        refresher.Start();
    }
    public void Dispose()
    {
        // The null-conditional call lets Dispose run even when OnInitialized never assigned the
        // refresher.
        refresher?.Dispose();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per source location for Blazor's diffing, which is why every
        // row in the loop below reuses the same numbers 10–68.
        builder.OpenComponent<PageTemplate>(0);
        builder.AddComponentParameter(1, "TitleText", "Активные обмены");
        builder.AddAttribute(2, "Content", (RenderFragment)renderTable);
        builder.CloseComponent();
    }

    private void renderTable(RenderTreeBuilder builder)
    {
        builder.OpenElement(3, "table");
        builder.AddAttribute(4, "id", "myTable");
        builder.AddAttribute(5, "class", "table table-striped table-bordered display");
        builder.AddAttribute(6, "style", "width:100%");
        builder.AddMarkupContent(7, "<thead><tr><th>ID</th>\n<th>Время создания<br>Время изменения</th>\n<th>Сумма</th>\n<th>Получаем</th>\n<th>Отдаём</th>\n<th>Сумма</th>\n<th>Состояние</th>\n<th>Клиент</th>\n<th>Оператор</th></tr></thead>\n");
        builder.OpenElement(8, "tbody");
        if (exchanges == null)
        {
            // Nine empty cells, one for each of the nine header columns, so the table keeps its
            // shape while there is no list.
            builder.AddMarkupContent(9, "<tr><td></td>\n<td></td>\n<td></td>\n<td></td>\n<td></td>\n<td></td>\n<td></td>\n<td></td>\n<td></td></tr>");
        }
        else
        {
            int rowNumber = 1;
            foreach (Exchange exchange in exchanges)
            {
                builder.OpenElement(10, "tr");
                builder.AddAttribute(11, "role", "row");
                // Row 1 gets "odd" and row 2 gets "even". When BlackNotes is null, the lifted
                // comparison null > 0 is false, so the class is just the parity plus a trailing
                // space.
                string parity = rowNumber % 2 == 0 ? "even" : "odd";
                string blackListed = exchange.BlackNotes?.Count > 0 ? "black-listed" : "";
                builder.AddAttribute(12, "class", parity + " " + blackListed);
                // Each foreach iteration has its own exchange variable, so each row's handler
                // opens that row's ID and not the last one in the list.
                builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenExchange(exchange.ID)));

                builder.OpenElement(14, "td");
                // The cell shows the ID converted by BaseToClientID, while navigation uses the raw
                // exchange.ID.
                builder.AddContent(15, Exchange.BaseToClientID(exchange.ID));
                builder.CloseElement();
                builder.AddMarkupContent(16, "\n");

                builder.OpenElement(17, "td");
                builder.AddContent(18, XDateTime.View(exchange.StartStamp, null));
                builder.AddMarkupContent(19, "<br>");
                builder.AddContent(20, XDateTime.View(exchange.StateStamp, null));
                builder.CloseElement();
                builder.AddMarkupContent(21, "\n");

                builder.OpenElement(22, "td");
                builder.AddAttribute(23, "class", "sum gross-text");
                builder.AddContent(24, MoneyHtml.Html(exchange.InSum, MoneyFormatVariants.Pay, true));
                builder.CloseElement();
                builder.AddMarkupContent(25, "\n");

                builder.OpenElement(26, "td");
                builder.OpenComponent<CurImg>(27);
                builder.AddComponentParameter(28, "Class", "ps-icon mr-2");
                builder.AddComponentParameter(29, "Currency", exchange.InCurrency);
                builder.AddComponentParameter(30, "System", exchange.InPaySystem);
                builder.CloseComponent();
                builder.AddMarkupContent(31, "\n");
                builder.AddContent(32, exchange.InCurrency?.AdminName);
                builder.CloseElement();
                builder.AddMarkupContent(33, "\n");

                builder.OpenElement(34, "td");
                builder.AddAttribute(35, "class", "sum");
                builder.AddContent(36, exchange.OutCurrency?.AdminName);
                builder.AddMarkupContent(37, "\n");
                builder.OpenComponent<CurImg>(38);
                builder.AddComponentParameter(39, "Class", "ps-icon ml-2");
                builder.AddComponentParameter(40, "Currency", exchange.OutCurrency);
                builder.AddComponentParameter(41, "System", exchange.OutPaySystem);
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(42, "\n");

                builder.OpenElement(43, "td");
                builder.AddAttribute(44, "class", "sum gross-text");
                builder.AddContent(45, MoneyHtml.Html(exchange.OutSum, MoneyFormatVariants.Pay, true));
                builder.CloseElement();
                builder.AddMarkupContent(46, "\n");

                builder.OpenElement(47, "td");
                builder.AddContent(48, XExchangeState.Html(exchange.State));
                builder.CloseElement();
                builder.AddMarkupContent(49, "\n");

                builder.OpenElement(50, "td");
                if (exchange.Client != null)
                {
                    // A blank or whitespace-only name falls back to the client's numeric ID. For
                    // example, Name "  " with ID 42 renders "[42]".
                    string clientName = string.IsNullOrWhiteSpace(exchange.Client.Name)
                        ? exchange.Client.ID.ToString()
                        : exchange.Client.Name;
                    builder.OpenElement(51, "span");
                    builder.AddContent(52, ObjectLinkExt.HLink(exchange.Client.Link, "[" + clientName + "]"));
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(53, "\n");

                builder.OpenElement(54, "td");
                builder.AddContent(55, exchange.Manager?.Name);
                builder.AddMarkupContent(56, "<br>");
                // AuthPhoto gets an authorization button, Manual gets no button, and every other
                // state gets a button that switches the exchange to Manual.
                if (exchange.State == ExchangeStates.AuthPhoto)
                {
                    builder.OpenElement(57, "button");
                    builder.AddAttribute(58, "class", "btn btn-outline-secondary btn-sm");
                    builder.AddAttribute(59, "style", "width:100%");
                    builder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UriHelper.NavigateTo($"/authphoto/{exchange.ID}")));
                    // Stopping propagation keeps the row's own onclick from also firing and
                    // navigating to /manage.
                    builder.AddEventStopPropagationAttribute(67, "onclick", true);
                    builder.AddMarkupContent(61, "Авторизация");
                    builder.CloseElement();
                }
                else if (exchange.State != ExchangeStates.Manual)
                {
                    builder.OpenElement(62, "button");
                    builder.AddAttribute(63, "class", "btn btn-outline-secondary btn-sm");
                    builder.AddAttribute(64, "style", "width:100%");
                    builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => manualManage(exchange)));
                    // Same reason as the authorization button: the row click must not run in
                    // addition to manualManage.
                    builder.AddEventStopPropagationAttribute(68, "onclick", true);
                    builder.AddMarkupContent(66, "Ручное");
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.CloseElement();
                rowNumber++;
            }
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    private async Task refresh()
    {
        List<Exchange> new_ex = await repository.GetActiveExchanges();
        // Sorting on the negated membership test puts states in OperatorNeedStates first, because
        // false orders before true. Ties are then ordered by oldest StartStamp. For example, B (no
        // operator needed, started 10:00) and A (operator needed, 10:05) sort as A, B. An empty
        // list is stored unsorted.
        if (new_ex.Count>0)
        {
            new_ex=new_ex.OrderBy(e=>!Exchange.OperatorNeedStates.Contains(e.State)).ThenBy(e=>e.StartStamp).ToList();
        }
        exchanges=new_ex;
        // Called from the refresher as well as from a click. A call outside component event
        // handling gets no automatic re-render, so the table is redrawn explicitly.
        StateHasChanged();
    }

    protected void OpenExchange(int id)
    {
        UriHelper.NavigateTo($"/manage/{id}");
    }

    private async Task manualManage(Exchange exchange)
    {
        // Requests the Manual state with the argument "00". Only an OK code opens the manage page.
        // Any other code reloads the list, so the row shows the exchange's current state.
        RepositoryResult resp=await repository.ExchangeChangeState(exchange.ID, ExchangeStates.Manual, "00");
        if (resp.Code==ExchangeCreateCodes.OK) OpenExchange(exchange.ID);
        else await refresh();
    }
}
