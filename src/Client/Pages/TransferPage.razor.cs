/*
 * Shows one transfer, chosen by the route id, inside the shared page template and keeps it current
 * by polling. OnInitialized starts a PageRefresh that repeatedly calls refresh. Refresh passes the
 * id to the captured raw-info component, loads the transfer from the repository and re-renders.
 * The render methods read the stored transfer and tolerate null until the first successful load.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using shared;
namespace manager.client.Pages;
[Route("/transfer/{id}")]
public class TransferPage : ComponentBase, IDisposable
{
    /// <summary>
    /// Stays null until refresh gets a zero result code, which is why every render path reads it
    /// with null-conditional access.
    /// </summary>
    private Transfer transfer;
    private Templates.PageRefresh refresher;
    /// <summary>
    /// Set by the reference capture in RenderContent, so it stays null until the first render has
    /// completed.
    /// </summary>
    private Shared.TransferRawInfo rawInfo;

    [Parameter] public string id {get;set;}
    [Inject] private IManagerRepository repository {get;set;}

    private string pinSummary {get;set;}
    private string PIN {get;set;}

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Templates.PageTemplate>(0);
        builder.AddAttribute(1, "Title", (RenderFragment)RenderTitle);
        builder.AddAttribute(8, "Content", (RenderFragment)RenderContent);
        builder.CloseComponent();
    }

    private void RenderTitle(RenderTreeBuilder title)
    {
        title.AddMarkupContent(2, "\n        Операция № ");
        title.OpenElement(3, "strong");
        title.AddContent(4, id);
        title.CloseElement();
        title.AddMarkupContent(5, " статус ");
        title.OpenElement(6, "strong");
        // Shows an empty status until the first successful load, because transfer starts out null.
        title.AddContent(7, transfer?.State);
        title.CloseElement();
    }

    private void RenderContent(RenderTreeBuilder content)
    {
        content.OpenElement(9, "div");
        content.AddAttribute(10, "class", "row");

        content.OpenElement(11, "div");
        content.AddAttribute(12, "class", "col-sm-6");

        content.OpenElement(13, "div");
        content.AddAttribute(14, "class", "card");
        content.OpenElement(15, "div");
        content.AddAttribute(16, "class", "card-body");
        content.OpenComponent<Shared.TransferInfo>(17);
        content.AddComponentParameter(18, "Transfer", transfer);
        content.CloseComponent();
        content.CloseElement();
        content.CloseElement();

        content.AddMarkupContent(19, "\n                ");
        content.OpenElement(20, "div");
        content.AddAttribute(21, "class", "card mt-3");
        content.OpenElement(22, "div");
        content.AddAttribute(23, "class", "card-body");
        content.OpenComponent<Shared.TransferRawInfo>(24);
        // The reference lets refresh set TransferId directly, since no parameter is passed to this
        // component here.
        content.AddComponentReferenceCapture(25, value => rawInfo = (Shared.TransferRawInfo)value);
        content.CloseComponent();
        content.CloseElement();
        content.CloseElement();

        content.CloseElement();

        content.AddMarkupContent(26, "\n            ");
        content.OpenElement(27, "div");
        content.AddAttribute(28, "class", "col-sm-6");
        RenderTaskLinks(content);
        content.CloseElement();

        content.CloseElement();
    }

    private void RenderTaskLinks(RenderTreeBuilder content)
    {
        // Without a task, the right-hand column is rendered empty.
        if (transfer?.Task == null)
            return;

        content.AddMarkupContent(29, "<div class=\"text-muted\">Задача</div>\n                    ");
        content.OpenElement(30, "div");
        content.AddContent(31, ObjectLinkExt.HLink(transfer.Task.Link, null));
        content.CloseElement();
        content.AddMarkupContent(32, "\n                    ");
        // This label is written even when neither document id is set, and then no link follows it.
        content.AddMarkupContent(33, "<div class=\"text-muted\">Документ</div>");

        // When both ids are present, the exchange id is used and the balance adjustment id is
        // ignored.
        if (transfer.Task.ExchangeID.HasValue)
        {
            content.OpenElement(34, "div");
            content.AddContent(35, ObjectLinkExt.HLink(new ObjectLink(ObjectLinkTypes.Exchange, transfer.Task.ExchangeID.ToString()), null));
            content.CloseElement();
        }
        else if (transfer.Task.BalanceAdjustmentID.HasValue)
        {
            content.OpenElement(36, "div");
            content.AddContent(37, ObjectLinkExt.HLink(new ObjectLink(ObjectLinkTypes.BalanceAdjustment, transfer.Task.BalanceAdjustmentID.ToString()), null));
            content.CloseElement();
        }
    }

    public void Dispose()
    {
        // The null check covers disposal that happens before OnInitialized has created the
        // refresher.
        if (refresher != null) refresher.Dispose();
    }

    protected override void OnInitialized()
    {
        // PageRefresh receives the callback and the value 1500, and Start begins the repeated
        // calls.
        refresher = new Templates.PageRefresh(refresh, 1500);
        refresher.Start();
    }

    protected async Task refresh()
    {
        try
        {
            // If a tick arrives before the first render, rawInfo is null. The exception is caught
            // below, and that tick loads nothing.
            rawInfo.TransferId = id;

            // A non-numeric id makes int.Parse throw. The catch writes the message to the console,
            // and the page keeps its previous state.
            var res = await repository.GetTransfer(int.Parse(id));
            if (res.Code == 0)
            {
                transfer = res.Value;
                // The call comes from the refresher, not from one of the component's own event
                // handlers, so the re-render must be requested explicitly.
                StateHasChanged();
            }
            else
                Console.WriteLine(res.Description);
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }
}
