/*
 * Refreshes the dashboard every 10 seconds by updating the exchanges chart and reloading site
 * settings in parallel.
 */
using Microsoft.AspNetCore.Components;

namespace manager.client.Pages
{
    public partial class Index : ComponentBase, IDisposable
    {
        Templates.PageRefresh? refresher;
        Shared.SiteSettingsEdit? SiteSettingsEdit;
        Shared.ExchangesChart? ExchangesChart;

        public void Dispose()
        {
            refresher?.Dispose();
        }

        protected override void OnInitialized()
        {
            refresher = Templates.PageRefresh.Run(refresh,10000);
        }
        
        async Task refresh()
        {
            // Both child components must be rendered first, and Task.WhenAll waits for both calls.
            await Task.WhenAll(ExchangesChart!.Refresh(), SiteSettingsEdit!.GetSettings());
        }
    }
}
