using manager.client.Templates;
using Microsoft.AspNetCore.Components;
using QueryDesignerCore;
using shared;
using System;
using System.Threading.Tasks;

namespace manager.client.Shared
{
    public partial class ClientBalanceHistory: IDisposable
    {
        [Parameter]
        public shared.Client Client { get; set; } = null!;
        [Parameter]
        public Action<Client>? ClientChanged { get; set; }


        [Inject]
        IManagerRepository repository { get; set; } = null!;
        [CascadingParameter]
        public ITabsNode? tabs { get; set; }

        TableTemplate<BalanceClientView> accountsTable { get; set; } = null!;

        PageRefresh refresher = null!;

        bool loaded = false;

        TreeFilter? treeFilter { get; set; }

        public void Dispose()
        {
            
        }

        protected override async Task OnParametersSetAsync()
        {
            if (Client is not null)
            {
                // A missing filter counts as 0, so the first customer always differs and triggers
                // a load, assuming 0 is never a real customer ID.
                if ((int?)(treeFilter?.Value ?? 0) != Client.ID)
                {
                    if (accountsTable?.Table?.Rows != null)
                    {
                        // Clearing rows makes the table show its loading line instead of the
                        // previous customer's history.
                        accountsTable.Table.Rows = null;
                    }
                    loaded = false;
                }
                // Rebuilt on every parameter pass, even for the same customer, so the table gets a
                // fresh filter object.
                treeFilter = new TreeFilter { Field = "ClientID", FilterType = WhereFilterType.Eq, Value = Client.ID };
            }
            else
            {
                treeFilter = null;
                if (accountsTable?.Table?.Rows != null)
                {
                    accountsTable.Table.Rows = null;
                }
            }
            // Loads only once per customer, only while the balance tab is the active one and once
            // the table is bound by the first render; the flag is set before the await so a second
            // parameter pass during the request does not start another load.
            if (!loaded && accountsTable is not null && tabs!.Active.GetTitle() == "Движения баланса" && treeFilter is not null)
            {
                loaded = true;
                await refresh();
            }
        }
        async Task refresh()
        {
            try
            {
                // The filter is pushed into the table settings here because sorting and paging
                // changes also call this method.
                accountsTable.Settings.TreeFilter = treeFilter;

                var result = await repository.GetClientBalanceHistory(accountsTable.Settings);
                if (result.Success)
                {
                    accountsTable.Table = result.Value;
                }
                else
                    loaded = false;
            }
            catch (Exception e)
            {
                // A failed load is tried again on the next parameter pass.
                loaded = false;
                System.Console.WriteLine("Client balance history refresh error " + e.Message);
            }
        }
    }
}
