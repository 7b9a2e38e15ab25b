using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using templates;

using shared;
using manager.client.Templates;
using manager.client.Shared;

using ChartJs.Blazor.Charts;
using ChartJs.Blazor.ChartJS.LineChart;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;

namespace manager.client.Pages;

[Route("/currencies")]
public partial class CurrenciesPage : ComponentBase, IDisposable
{

    /// <summary>
    /// Last currency the user clicked; the row whose currency ID matches it gets the "selected"
    /// class.
    /// </summary>
    CurInfo? Selected { get; set; } = null;
    bool showPercept = true;
    bool deltaPercept = false;

    List<CurInfo> Currencies
    {
        get { return storage.Currencies; }
        set { storage.Currencies = value; }
    }

    [Inject] private LocalStorage storage { get; set; } = default!;
    [Inject] private IManagerRepository repository { get; set; } = default!;
    [Inject] NavigationManager UriHelper { get; set; } = default!;

    private PageRefresh refresher = default!;
    int iteration = 0;

    /// <summary>
    /// Starts at 1 and refresh never lets it become 0, so the share-of-reserves division never
    /// divides by zero.
    /// </summary>
    decimal allReserves = 1;

    protected override void OnInitialized()
    {
        // Polls every 3000 ms; the PageRefresh is kept so Dispose can stop it when the page is
        // left.
        refresher = PageRefresh.Run(refresh, 3000);
    }


    private async Task refresh()
    {
        try
        {
            
            if (storage?.Settings?.DisplayBaseCurrency is null)
            {
                await storage!.UpdateSettings();
            }

            // Tags this call; a later refresh or a buy/sell toggle bumps the counter, so a slower
            // response that returns afterwards is dropped.
            int iter = ++iteration;

            var currencies = await repository.GetActualCurrencies();

            // Drops stale results so an older response cannot overwrite newer data or undo a
            // just-toggled buy/sell state.
            if (iter < iteration) return;

            // Only currencies without a BaseCurrencyID count toward the total; a missing price
            // makes that currency add 0. Example: reserves 10 at price 5 and 2 at price 25 give
            // 100.
            allReserves = currencies.Where(c => !c.Currency.BaseCurrencyID.HasValue).Sum(c => c.ReserveAll * c.Price ?? 0);
            // An empty list or all-zero reserves would make every share a division by zero, so 1
            // is used instead.
            allReserves = allReserves == 0 ? 1 : allReserves;

            Currencies = currencies
                .OrderBy(c => c.Currency.SortOrder)
                .ThenBy(c => c.Currency.ID) 
                .ToList();
            // Needed because this runs from the timer, outside Blazor's event handling, which
            // would otherwise not re-render.
            StateHasChanged();
        }
        catch (Exception ex)
        {
            // Errors are only logged, so the table keeps the last good data and polling continues.
            Console.WriteLine("Currencies refresh error " + ex.Message);
        }
    }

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
        // Invalidates any refresh already in flight so its pre-toggle data is not shown over the
        // change.
        iteration++;
        await repository.CurrencySetBalanceDirect(info!.Currency!.ID, info.Currency.BalanceDirect);
    }

    void priceHistory(CurrencyIds id)
    {
        UriHelper.NavigateTo($"/pricehistory/{id}");
    }

    public void Dispose()
    {
        refresher?.Dispose();
    }

    /// <summary>
    /// Positive reasons render dark, zero renders primary, negatives render info.
    /// </summary>
    string toggleReasonClass(int reason)
    {
        if (reason > 0) return "text-dark";
        if (reason == 0) return "text-primary";
        return "text-info";
    }
}
