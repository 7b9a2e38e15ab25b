/*
 * Shows one managed account picked by the route id and reloads it from the repository every 1500
 * ms, using a PageRefresh timer that starts in OnInitialized and is disposed with the page. The
 * navigation handlers pass the same id on to related pages. Credentials are requested through a
 * PIN dialog, and credsVisible is set once the repository reports success.
 */
using manager.client.Shared;
using manager.client.Templates;
using Microsoft.AspNetCore.Components;
using shared;
using templates;

namespace manager.client.Pages;

public partial class ManagedAccountPage : IDisposable
{
    [Parameter]
    public string id { get; set; }

    [Inject]
    IManagerRepository repository { get; set; }

    PageRefresh refresher;

    PaySysManagedAccount account {  get; set; }

    bool credsVisible;

    DialogPIN sendCredPIN { get; set; }

    Result<PaySysCreds> answerSendCred { get; set; }

    public void Dispose()
    {
        // The null check covers disposal before OnInitialized has created the timer.
        refresher?.Dispose();
    }

    protected override void OnInitialized()
    {
        refresher = PageRefresh.Run(refresh, 1500);
    }

    protected async Task refresh()
    {
        try
        {
            // The id is parsed again on every tick. If it is not numeric, the exception is only
            // logged and account keeps its last value.
            account = await repository.GetManagedAccount(int.Parse(id));
            StateHasChanged();
        }
        catch(Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    void cancelEdit()
    {
        repository.Go("/managedaccounts");
    }

    void openHistory()
    {
        repository.Go("/accountrawlog/" + id);
    }

    void openBalances()
    {
        repository.Go("/managedaccountbalances/" + id);
    }

    void openAccount()
    {
        repository.Go("/payaccount/" + id);
    }

    async Task clickSendCred()
    {
        await sendCredPIN.Open();
    }

    async Task<Result> submitSendCred(string PIN)
    {
        // Cleared first so no earlier answer remains while the request is awaited.
        answerSendCred = null;
        answerSendCred = await repository.RequestCreds(int.Parse(id), PIN);
        if (answerSendCred.Success)
        {
            credsVisible = true;
            await InvokeAsync(StateHasChanged);
        }

        // The result goes back to the caller whether or not it succeeded.
        return answerSendCred;
    }
}
