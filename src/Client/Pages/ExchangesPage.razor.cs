/*
 * Keeps a table of exchanges current by polling every 1500 ms through a PageRefresh that starts on
 * initialization and is disposed with the page. On each tick, pay systems are fetched until a
 * nonempty list has loaded. Exchanges are then requested with the table's current Settings and
 * replace the table contents on success. SetStore and GetStore keep the table in LocalStorage.
 */
using Microsoft.AspNetCore.Components;
using shared;
using shared.PFST;

namespace manager.client.Pages
{
    public partial class ExchangesPage : ComponentBase, IDisposable
    {
        Templates.PageRefresh? refresher;
        Shared.TableTemplate<Exchange>? exchangesTable;
        List<PaySysInfo>? PaySystems { get; set; }

        [Inject] LocalStorage storage { get; set; } = default!;
        [Inject] IManagerRepository repository { get; set; } = default!;
        
        public void Dispose()
        {
            refresher?.Dispose();
        }

        protected override void OnInitialized()
        {
            refresher = Templates.PageRefresh.Run(refresh,1500);
        }

        async Task refresh()
        {
            try
            {
                if(PaySystems==null || PaySystems.Count == 0)
                {
                    var ps = await repository.GetPaySystems();
                    if(ps.Code == 0) { PaySystems = ps.Value; }
                }
                // exchangesTable is a component reference, so the table must have rendered before
                // the first tick, or the catch logs the error.
                var exchanges = await repository.GetExchanges(exchangesTable!.Settings);
                if (exchanges.Code == 0)
                {
                    exchangesTable!.Table = exchanges.Value!;
                }
            }
            catch(Exception ex) { Console.WriteLine("Exchanges refresh error "+ex.Message); }
        }
        public void SetStore(PFSTTable<Exchange> exchanges)
        {
            storage.Exchanges = exchanges;
        }
        public PFSTTable<Exchange>? GetStore()
        {
            return storage.Exchanges;
        }
    }
}
