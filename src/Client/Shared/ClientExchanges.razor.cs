/*
 * Shows one customer's exchanges in a table, filtered by the ClientID parameter. On each parameter
 * pass it builds a ClientID equality filter, clears the shown rows when the customer changes or is
 * gone, and then asks the repository for exchanges using the table's own settings. It loads again
 * on every parameter pass, with no flag to skip repeat requests.
 */
using manager.client.Templates;
using Microsoft.AspNetCore.Components;
using QueryDesignerCore;
using shared;
using System;
using System.Threading.Tasks;
using shared.PFST;

namespace manager.client.Shared
{
    public partial class ClientExchanges: IDisposable
    {
        [Parameter]
        public string ClientID { get; set; } = null!;

        [Inject]
        LocalStorage storage { get; set; } = null!;
        [Inject]
        IManagerRepository repository { get; set; } = null!;
        [CascadingParameter]
        ITabsNode? tabs { get; set; }

        TableTemplate<Exchange> exchangesTable { get; set; } = null!;

        PageRefresh refresher = null!;

        TreeFilter? treeFilter { get; set; }

        public void Dispose()
        {
            
        }

        protected override async Task OnParametersSetAsync()
        {
            if (!String.IsNullOrWhiteSpace(ClientID))
            {
                // The old filter value is compared as text, so a stored 5 and a ClientID of "5"
                // match and the rows are kept.
                if (treeFilter?.Value?.ToString() != ClientID)
                {
                    if (exchangesTable?.Table?.Rows != null)
                    {
                        exchangesTable.Table.Rows = null;
                    }
                }
                // ClientID must hold an integer; int.Parse throws otherwise.
                treeFilter = new TreeFilter { Field = "ClientID", FilterType = WhereFilterType.Eq, Value = int.Parse(ClientID) };
            }
            else
            {
                treeFilter = null;
                if (exchangesTable?.Table?.Rows != null)
                {
                    exchangesTable.Table.Rows = null;
                }
            }
            await refresh();
        }
        async Task refresh()
        {
            try
            {
                // Nothing loads unless the "Обмены" tab is active, a customer is set and the table
                // has been bound by a render.
                if (tabs?.Active?.GetTitle() != "Обмены" || treeFilter is null || exchangesTable?.Settings is null) return;

                exchangesTable.Settings.TreeFilter = treeFilter;

                var result = await repository.GetExchanges(exchangesTable.Settings);
                // Only code 0 replaces the table; any other code leaves the previous contents in
                // place.
                if (result.Code == 0)
                {
                    exchangesTable.Table = result.Value;
                }
            }
            catch (Exception e)
            {
                // Errors are written to the console and not rethrown.
                System.Console.WriteLine("Exchanges refresh error " + e.Message);
            }
        }
    }
}
