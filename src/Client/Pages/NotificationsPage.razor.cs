/*
 * Lists notifications in a five-column table and keeps the list current by handing refresh to
 * Templates.PageRefresh.Run with 5000. refresh replaces the whole list from the repository and
 * requests a re-render. Until a list arrives, the table body shows a single Loading row. The
 * refresher handle is disposed together with the page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using manager.client.Shared;
using shared;

namespace manager.client.Pages;

[Route("/notifications")]
public class NotificationsPage: ComponentBase, IDisposable
{
    [Inject]
    IManagerRepository repository { get; set; }
            
    /// <summary>
    /// Null means nothing has been loaded yet, or the repository returned null.
    /// </summary>
    private List<Notification>? notifications { get; set; }

    private Templates.PageRefresh refresher;

    public void Dispose()
    {
        refresher?.Dispose();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Templates.PageTemplate>(0);
        builder.AddComponentParameter(1, "TitleText", "Список оповещений");
        builder.AddAttribute(2, "Content", (RenderFragment)(content =>
        {
            content.OpenElement(3, "div");
            content.AddAttribute(4, "class", "row");
            content.OpenElement(5, "div");
            content.AddAttribute(6, "class", "col-sm-12");
            content.OpenElement(7, "table");
            content.AddAttribute(8, "id", "BalancesTable");
            content.AddAttribute(9, "class", "table table-striped table-bordered");
            content.AddAttribute(10, "style", "width:100%");
            content.AddMarkupContent(11, "<thead><tr><th>Время</th>\n                            <th>Уровень</th>\n                            <th>Тип</th>\n                            <th>Сообщение</th>\n                            <th>Ссылка</th></tr></thead>\n                    ");
            content.OpenElement(12, "tbody");
            // One cell spanning all five header columns holds the loading indicator.
            if (notifications == null)
            {
                content.OpenElement(13, "tr");
                content.OpenElement(14, "td");
                content.AddAttribute(15, "colspan", "5");
                content.OpenComponent<Loading>(16);
                content.CloseComponent();
                content.CloseElement();
                content.CloseElement();
            }
            else
            {
                // Counts rows for the striping classes: row 1 gets "odd", row 2 gets "even", and
                // so on.
                int row = 1;
                foreach (var notification in notifications)
                {
                    content.OpenElement(17, "tr");
                    content.AddAttribute(18, "role", "row");
                    content.AddAttribute(19, "class", row % 2 == 0 ? "even" : "odd");
                    content.OpenElement(20, "td");
                    content.AddContent(21, notification.Created.ToString());
                    content.CloseElement();
                    content.AddMarkupContent(22, "\n                                    ");
                    content.OpenElement(23, "td");
                    content.AddContent(24, notification.Level);
                    content.CloseElement();
                    content.AddMarkupContent(25, "\n                                    ");
                    content.OpenElement(26, "td");
                    content.AddContent(27, notification.Type);
                    content.CloseElement();
                    content.AddMarkupContent(28, "\n                                    ");
                    content.OpenElement(29, "td");
                    content.AddContent(30, notification.Message);
                    content.CloseElement();
                    content.AddMarkupContent(31, "\n                                    ");
                    content.OpenElement(32, "td");
                    // Without a Tag the link cell stays empty. With one, ObjectLinkExt.HLink
                    // builds the cell content.
                    if (notification.Tag != null)
                    {
                        content.OpenElement(33, "span");
                        content.AddContent(34, ObjectLinkExt.HLink(notification.Tag, null));
                        content.CloseElement();
                    }
                    content.CloseElement();
                    content.CloseElement();
                    row++;
                }
            }

            // Closes tbody, table and the two wrapping divs, in that order.
            content.CloseElement();
            content.CloseElement();
            content.CloseElement();
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // The returned handle is kept so Dispose can release it when the page goes away.
        refresher = Templates.PageRefresh.Run(refresh, 5000);
    }    
    
    /// <summary>
    /// A failed fetch is only written to the console, and notifications keeps its last list, so the
    /// table does not fall back to Loading.
    /// </summary>
    protected async Task refresh()
    {
        try
        {
            notifications = await repository.GetNotifications();
            // refresh is not called from a UI event, so the re-render has to be requested here.
            StateHasChanged();
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }
    
}
