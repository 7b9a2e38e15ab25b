/*
 * Loads a customer's referrals from the repository on each parameter pass that has a non-null
 * Client, but only while the "Партнерки" tab is active.
 */
using manager.client.Templates;
using Microsoft.AspNetCore.Components;
using QueryDesignerCore;
using shared;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace manager.client.Shared
{
    public partial class ClientReferrals : IDisposable
    {
        [Parameter]
        public shared.Client Client { get; set; } = null!;
        [Parameter]
        public Action<Client>? ClientChanged { get; set; }

        IEnumerable<ReferralView>? referrals { get; set; }

        Client? client { get; set; }
        [CascadingParameter]
        ITabsNode? tabs { get; set; }


        [Inject]
        IManagerRepository repository { get; set; } = null!;

        public void Dispose()
        {
        }
        protected override async Task OnParametersSetAsync()
        {
            if (Client is not null)
            {
                await refresh();
            }
        }
        async Task refresh()
        {
            try
            {
                // If no ancestor cascades tabs, the NullReferenceException here is caught below
                // and only logged.
                if (tabs!.Active.GetTitle() != "Партнерки") return;
                referrals = await repository.GetClientReferrals(Client.ID);
                // Requests a render as soon as the list is assigned.
                StateHasChanged();
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Referrals refresh error " + e.Message);
            }
        }
    }
}
