/*
 * Shows account balance adjustments as a paged, sortable and filterable table, with a button that
 * opens the form for a new adjustment. The markup is built by hand: a PageTemplate receives the
 * action button and the table content, and the TableTemplate receives the column headers, a
 * loading row and a cell renderer for each record. The table reads and writes its data store
 * through LocalStorage via the get and set callbacks rather than holding it in the component. A
 * PageRefresh started in OnInitialized calls refresh, which fetches rows from the repository using
 * the table's own settings, and Dispose stops it.
 */
using manager.client.Shared;
using manager.client.Templates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using shared;
using shared.PFST;

namespace manager.client.Pages;

[Route("/balanceadjustments")]
public class BalanceAdjustmentsPage : ComponentBase, IDisposable
{
    [Inject]
    LocalStorage storage { get; set; }

    [Inject]
    IManagerRepository repository { get; set; }

    [Inject]
    NavigationManager UriHelper { get; set; }

    /// <summary>
    /// Timer handle created in OnInitialized; it stays null until then, which is why Dispose uses a
    /// null-conditional call.
    /// </summary>
    PageRefresh refresher = null;
    /// <summary>
    /// Set by the component reference capture when the table renders; refresh reads its Settings
    /// and assigns its Table, so it must be non-null by the time refresh runs.
    /// </summary>
    private TableTemplate<BalanceAdjustment> list { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTemplate>(0);
        builder.AddComponentParameter(1, "TitleText", "Список корректировок балансов счетов");
        builder.AddAttribute(2, "Actions", (RenderFragment)renderActions);
        builder.AddAttribute(7, "Content", (RenderFragment)renderContent);
        builder.CloseComponent();
    }

    void renderActions(RenderTreeBuilder builder)
    {
        builder.OpenElement(3, "button");
        builder.AddAttribute(4, "class", "btn btn-primary");
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, create));
        builder.AddMarkupContent(6, "Новый");
        builder.CloseElement();
    }

    void renderContent(RenderTreeBuilder builder)
    {
        // With no storage or no Settings, no table is rendered and list stays null; refresh then
        // throws on list.Settings, and its catch only logs the message.
        if (storage?.Settings == null)
            return;

        builder.OpenComponent<TableTemplate<BalanceAdjustment>>(8);
        builder.AddComponentParameter(9, "Id", "BalanceAdjsTable");
        // The table's data goes to LocalStorage.BalanceAdjustments instead of component state, so
        // the last loaded table is kept in storage.
        builder.AddComponentParameter(10, "GetStore", (Func<PFSTTable<BalanceAdjustment>>)GetBalanceAdjustments);
        builder.AddComponentParameter(11, "SetStore", (Action<PFSTTable<BalanceAdjustment>>)SetBalanceAdjustments);
        // The table receives refresh as its SettingsChanged callback, the same method the timer
        // calls.
        builder.AddComponentParameter(12, "SettingsChanged", (Func<Task>)refresh);
        builder.AddComponentParameter(13, "Paged", true);
        // Page-size choices are passed as one comma-separated string: 15, 30 or 100 rows.
        builder.AddComponentParameter(14, "PageSizes", "15,30,100");
        builder.AddComponentParameter(15, "PageFrameSize", 9);
        builder.AddAttribute(16, "SimpleHead", (RenderFragment)renderHead);
        // Placeholder row; its colspan of 9 matches the nine header columns and the nine cells
        // written by renderLine.
        builder.AddAttribute(77, "EmptyLine", (RenderFragment)renderEmptyLine);
        // Wraps renderLine into a RenderFragment<BalanceAdjustment>, so for each record the table
        // supplies, a fragment is built that writes that record's cells.
        builder.AddAttribute(81, "SimpleLine", (RenderFragment<BalanceAdjustment>)(line => lineBuilder => renderLine(lineBuilder, line)));
        builder.AddComponentReferenceCapture(110, value => list = (TableTemplate<BalanceAdjustment>)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// Header cells are in the same order as renderLine's cells; Сумма and Стоимость are plain th
    /// markup with no sorting or filtering, and each reference filter names a link column plus a
    /// display field and a value field, ID in every case here.
    /// </summary>
    void renderHead(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ColumnTemplate>(17);
        builder.AddComponentParameter(18, "Name", "ID");
        builder.AddComponentParameter(19, "Ordering", true);
        builder.AddComponentParameter(20, "Header", "ID");
        builder.AddComponentParameter(21, "Class", "no-spin id-col");
        builder.AddComponentParameter(22, "Filtering", true);
        builder.AddComponentParameter(23, "FilterType", FilterTypes.Number);
        builder.CloseComponent();

        builder.OpenComponent<ColumnTemplate>(25);
        builder.AddComponentParameter(26, "Name", "Stamp");
        builder.AddComponentParameter(27, "Header", "Создан");
        builder.AddComponentParameter(28, "Ordering", true);
        // The creation stamp column passes OrderDirection.Desc as its Direction.
        builder.AddComponentParameter(29, "Direction", OrderDirection.Desc);
        builder.CloseComponent();

        builder.OpenComponent<ColumnTemplate>(31);
        builder.AddComponentParameter(32, "Name", "PaySystem");
        builder.AddComponentParameter(33, "Header", "Платежка");
        builder.AddComponentParameter(34, "Ordering", true);
        // Sorting by pay system uses Name as the OrderField rather than the column name.
        builder.AddComponentParameter(35, "OrderField", "Name");
        builder.AddComponentParameter(36, "Filtering", true);
        builder.AddComponentParameter(37, "FilterType", FilterTypes.Reference);
        builder.AddComponentParameter(38, "FilterColumnLink", "PaySystemID");
        builder.AddComponentParameter(39, "FilterFieldName", "Name");
        builder.AddComponentParameter(40, "FilterFieldValue", "ID");
        builder.CloseComponent();

        builder.OpenComponent<ColumnTemplate>(42);
        builder.AddComponentParameter(43, "Name", "Account");
        builder.AddComponentParameter(44, "Header", "Счет");
        builder.AddComponentParameter(45, "Filtering", true);
        builder.AddComponentParameter(46, "FilterType", FilterTypes.Reference);
        builder.AddComponentParameter(47, "FilterColumnLink", "AccountID");
        builder.AddComponentParameter(48, "FilterFieldName", "Account.Record");
        builder.AddComponentParameter(49, "FilterFieldValue", "ID");
        builder.CloseComponent();

        builder.AddMarkupContent(51, "<th>Сумма</th>\n                    ");
        builder.AddMarkupContent(52, "<th>Стоимость</th>\n                    ");

        builder.OpenComponent<ColumnTemplate>(53);
        builder.AddComponentParameter(54, "Name", "Owner");
        builder.AddComponentParameter(55, "Header", "Владелец");
        builder.AddComponentParameter(56, "Filtering", true);
        builder.AddComponentParameter(57, "FilterType", FilterTypes.Reference);
        builder.AddComponentParameter(58, "FilterColumnLink", "OwnerID");
        builder.AddComponentParameter(59, "FilterFieldName", "Name");
        builder.AddComponentParameter(60, "FilterFieldValue", "ID");
        builder.CloseComponent();

        builder.OpenComponent<ColumnTemplate>(62);
        builder.AddComponentParameter(63, "Name", "Manager");
        builder.AddComponentParameter(64, "Header", "Оператор");
        builder.AddComponentParameter(65, "Filtering", true);
        builder.AddComponentParameter(66, "FilterType", FilterTypes.Reference);
        builder.AddComponentParameter(67, "FilterColumnLink", "ManagerID");
        builder.AddComponentParameter(68, "FilterFieldName", "Name");
        builder.AddComponentParameter(69, "FilterFieldValue", "ID");
        builder.CloseComponent();

        builder.OpenComponent<ColumnTemplate>(71);
        builder.AddComponentParameter(72, "Name", "Description");
        builder.AddComponentParameter(73, "Ordering", false);
        builder.AddComponentParameter(74, "Header", "Описание");
        builder.AddComponentParameter(75, "Filtering", true);
        builder.AddComponentParameter(76, "FilterType", FilterTypes.Text);
        builder.CloseComponent();
    }

    void renderEmptyLine(RenderTreeBuilder builder)
    {
        builder.OpenElement(78, "td");
        builder.AddAttribute(79, "colspan", "9");
        builder.OpenComponent<Loading>(80);
        builder.CloseComponent();
        builder.CloseElement();
    }

    void renderLine(RenderTreeBuilder builder, BalanceAdjustment line)
    {
        builder.OpenElement(82, "td");
        // The ID cell is a link to line.Link with the ID in brackets; ID 57 shows as [57].
        builder.AddContent(83, ObjectLinkExt.HLink(line.Link, $"[{line.ID}]"));
        builder.CloseElement();

        builder.OpenElement(85, "td");
        builder.AddContent(86, XDateTime.View(line.Stamp, null));
        builder.CloseElement();

        builder.OpenElement(88, "td");
        builder.AddContent(89, line.PaySystem.SmallName);
        builder.CloseElement();

        builder.OpenElement(91, "td");
        // Shows the account's Record in brackets as a link to line.Account.Link.
        builder.AddContent(92, ObjectLinkExt.HLink(line.Account.Link, "[" + line.Account.Account.Record + "]"));
        builder.CloseElement();

        builder.OpenElement(94, "td");
        builder.AddAttribute(95, "class", "sum");
        // Delta is formatted as is, while Price first passes through storage.DisplaySum before the
        // same money formatting.
        builder.AddContent(96, MoneyHtml.Html(line.Delta, MoneyFormatVariants.Pay, true));
        builder.CloseElement();

        builder.OpenElement(98, "td");
        builder.AddAttribute(99, "class", "sum");
        builder.AddContent(100, MoneyHtml.Html(storage.DisplaySum(line.Price), MoneyFormatVariants.Pay, true));
        builder.CloseElement();

        builder.OpenElement(102, "td");
        // Falls back to '#' plus the owner's ID when the name is null or blank: an owner with an
        // empty name and ID 42 shows as #42, and with no owner at all the text is just #.
        builder.AddContent(103, !string.IsNullOrWhiteSpace(line.Owner?.Name)
            ? line.Owner?.Name
            : "#" + line.Owner?.ID.ToString());
        builder.CloseElement();

        builder.OpenElement(105, "td");
        builder.AddContent(106, line.Manager?.Name);
        builder.CloseElement();

        builder.OpenElement(108, "td");
        builder.AddContent(109, line.Description);
        builder.CloseElement();
    }

    /// <summary>
    /// Stops the periodic refresh; the null check covers disposal before OnInitialized has run.
    /// </summary>
    public void Dispose()
    {
        refresher?.Dispose();
    }

    protected override void OnInitialized()
    {
        // 5 seconds refresh
        refresher = PageRefresh.Run(refresh, 5000);
    }

    async Task refresh()
    {
        try
        {
            // Requests rows for the table's current Settings; a nonzero Code leaves the shown
            // table unchanged.
            var r = await repository.GetBalanceAdjustments(list.Settings);
            if (r.Code == 0)
                list.Table = r.Value;
        }
        catch (Exception e)
        {
            // Any failure, including a null list before the table has rendered, is only written to
            // the console.
            Console.WriteLine($"BalanceAdjustments refresh error {e.Message}");
        }
    }

    public void SetBalanceAdjustments(PFSTTable<BalanceAdjustment> adjs)
    {
        storage.BalanceAdjustments = adjs;
    }

    public PFSTTable<BalanceAdjustment> GetBalanceAdjustments()
    {
        return storage.BalanceAdjustments;
    }

    void create()
    {
        // Opens the single-adjustment route with no ID, which the New button uses to create an
        // entry.
        UriHelper.NavigateTo("/balanceadjustment");
    }
}
