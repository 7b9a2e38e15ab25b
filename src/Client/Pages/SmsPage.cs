/*
 * Lists SMS messages in a table that reloads itself. OnInitialized starts a PageRefresh with
 * refresh and 3000, and refresh replaces sms with the repository's list when the call reports
 * success. Each row shows recipient and sender, receive and message times, and the message text.
 * Until the first successful load, a single loading row is shown.
 */
using manager.client.Shared;
using manager.client.Templates;
using Microsoft.AspNetCore.Components;
using shared;
namespace manager.client.Pages;

[Route("/sms")]
public class SmsPage : ComponentBase, IDisposable
{
    [Inject]
    IManagerRepository repository { get; set; }

    private List<SmsMessage>? sms { get; set; }
    
    
    /// <summary>
    /// Assigned in OnInitialized and disposed in Dispose.
    /// </summary>
    private PageRefresh refresher;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<PageTemplate>(0);
        __builder.AddComponentParameter(1, "TitleText", "Список SMS");
        __builder.AddAttribute(2, "Content", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenElement(3, "div");
            __builder2.AddAttribute(4, "class", "row");
            __builder2.OpenElement(5, "div");
            __builder2.AddAttribute(6, "class", "col-sm-12");
            __builder2.OpenElement(7, "table");
            __builder2.AddAttribute(8, "id", "SmsTable");
            __builder2.AddAttribute(9, "class", "table table-striped table-bordered");
            __builder2.AddAttribute(10, "style", "width:100%");
            __builder2.AddMarkupContent(11, "<thead><tr><th>Получатель<br>Отправитель</th>\n                            <th style=\"min-width:200px;\">Время получения<br>Время сообщения</th>\n                            <th>Сообщение</th></tr></thead>\n                    ");
            __builder2.OpenElement(12, "tbody");
            // Stays null until a load succeeds, so failed loads keep the loading row in place.
            if (sms == null)
            {
                __builder2.OpenElement(13, "tr");
                __builder2.OpenElement(14, "td");
                // Spans all three header columns.
                __builder2.AddAttribute(15, "colspan", "3");
                __builder2.OpenComponent<Loading>(16);
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.CloseElement();
            }
            else
            {
                // Striping counter: the first row is "odd", the second "even".
                int i = 1;
                foreach (var message in sms)
                {
                    __builder2.OpenElement(17, "tr");
                    __builder2.AddAttribute(18, "role", "row");
                    __builder2.AddAttribute(19, "class", i % 2 == 0 ? "even" : "odd");
                    __builder2.OpenElement(20, "td");
                    __builder2.AddContent(21, message.PhoneNumber);
                    __builder2.AddMarkupContent(22, "<br>");
                    __builder2.AddContent(23, message.Sender);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(24, "\n                                    ");
                    __builder2.OpenElement(25, "td");
                    // Receive time as hours:minutes:seconds, followed by day-month and a two-digit
                    // year.
                    __builder2.AddContent(26, message.ReceiveStamp.ToString("HH:mm:ss dd-MM-yy"));
                    __builder2.AddMarkupContent(27, "<br>\n                                        ");
                    __builder2.AddContent(28, XDateTime.View(message.Stamp, null));
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(29, "\n                                    ");
                    __builder2.OpenElement(30, "td");
                    __builder2.AddContent(31, message.Content);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    i++;
                }
            }
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
    }
    
    public void Dispose()
    {
        // Uses the null-conditional operator because Dispose can run before OnInitialized has
        // assigned the refresher.
        refresher?.Dispose();
    }

    protected override void OnInitialized()
    {
        // Hands refresh and 3000 to PageRefresh.Run. The handle is kept only so that Dispose can
        // dispose it.
        refresher = PageRefresh.Run(refresh, 3000);
    }

    protected async Task refresh()
    {
        try
        {
            var result = await repository.GetSMS();
            // On a non-zero code the previous list stays in place and the description is logged.
            if (result.Code == 0) sms = result.Value;
            else Console.WriteLine("Loas SMS error " + result.Description);
            // Re-renders even after a failure; sms is unchanged in that case.
            StateHasChanged();
        }
        catch (Exception ex)
        {
            // Exceptions are only logged, and the previous list is kept.
            Console.WriteLine(ex.Message);
        }
    }

    
}
