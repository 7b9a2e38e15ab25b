/*
 * Shows one exchange, picked by the route id, and reloads it every 1500 ms through a PageRefresh
 * that starts on initialization and is disposed with the page. Its actions open the manage route
 * or the blacklist dialog.
 */
using Microsoft.AspNetCore.Components;
using shared;

namespace manager.client.Pages
{
    public partial class ExchangePage : ComponentBase, IDisposable
    {
        [Parameter]
        public string id { get; set; } = default!;
        Exchange? exchange { get; set; }

        [Inject] NavigationManager UriHelper { get; set; } = default!;
        [Inject] IManagerRepository repository { get; set; } = default!;

        Templates.PageRefresh? refresher;
        Shared.BlackListAdd? blackListAdd;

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
                // The id is parsed again on each tick. A non-numeric id throws, and the catch only
                // logs it, so exchange keeps its last value.
                exchange = await repository.GetExchange(int.Parse(id));
                await InvokeAsync(StateHasChanged);
            }
            catch(Exception ex) { Console.WriteLine(ex.Message); }
        }

        void manageExchange()
        {
            repository.Go("manage/" + id);    
        }
        async Task toBlacklist()
        {
            await blackListAdd!.Open("add");
        }
    }
}
