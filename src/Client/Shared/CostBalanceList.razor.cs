/*
 * Shows cost balance entries in a paged table whose state is kept in LocalStorage and reloaded
 * from the repository on a timer and whenever the table settings change. It also hosts a popup for
 * creating documents. createOpen first loads the owner and payout setting lists and then shows the
 * popup. The popup has two tabs: one for profit calculation and two inventory variants, and one
 * for payout accrual. Each create handler raises a busy flag, calls the repository and stores the
 * result. A success closes the popup, and a failure stays open showing the error text.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DevExpress.Blazor;
using manager.client.Templates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using shared;
using shared.PFST;
using templates;

namespace manager.client.Shared;

public class CostBalanceList : ComponentBase, IDisposable
{
    /// <summary>
    /// Optional parent callback run after a row is selected; when null the selection is only kept
    /// in Selected.
    /// </summary>
    [Parameter]
    public Func<CostBalance,Task> SelectedLine { get; set; }
    
    /// <summary>
    /// Periodic refresh handle started in OnInitialized and disposed in Dispose.
    /// </summary>
    PageRefresh refresher;
    
    /// <summary>
    /// Filled by the reference capture during the first render; stays null before that, which
    /// Refresh checks.
    /// </summary>
    TableTemplate<CostBalance> table { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TableTemplate<CostBalance>>(0);
        builder.AddComponentParameter(1, "Id", "CostBalanceListTable");
        // The getter and setter let the table read and save its state through
        // storage.CostBalances.
        builder.AddComponentParameter(2, "GetStore", new Func<PFSTTable<CostBalance>>(getStore));
        builder.AddComponentParameter(3, "SetStore", new Action<PFSTTable<CostBalance>>(setStore));
        builder.AddComponentParameter(4, "SelectedLine", new Func<CostBalance, Task>(onSelect));
        // Whenever the table reports a settings change, Refresh reloads rows using the new
        // table.Settings.
        builder.AddComponentParameter(5, "SettingsChanged", new Func<Task>(Refresh));
        builder.AddComponentParameter(6, "Paged", true);
        builder.AddComponentParameter(7, "PageSizes", "15,30,100");
        builder.AddComponentParameter(8, "PageFrameSize", 8);
        // Sequence numbers continue across the fragment methods, 10–33 for the head, 35–37 for the
        // empty line, 39–54 for rows and 56–59 for actions, so each source position keeps its own
        // number.
        builder.AddComponentParameter(9, "SimpleHead", (RenderFragment)renderHead);
        builder.AddComponentParameter(34, "EmptyLine", (RenderFragment)renderEmptyLine);
        builder.AddComponentParameter(38, "SimpleLine", (RenderFragment<CostBalance>)renderLine);
        builder.AddComponentParameter(55, "Actions", (RenderFragment)renderActions);
        // Refresh uses this captured reference to read Settings and assign Table.
        builder.AddComponentReferenceCapture(60, value => table = (TableTemplate<CostBalance>)value);
        builder.CloseComponent();

        builder.AddMarkupContent(61, "\n\n");

        builder.OpenComponent<DxPopup>(62);
        builder.AddComponentParameter(63, "HeaderText", "Создание документа");
        builder.AddComponentParameter(64, "CssClass", "middle-popup");
        // visible is passed in and VisibleChanged writes it back, so closing the popup from its
        // own controls keeps the field in step.
        builder.AddComponentParameter(65, "Visible", visible);
        builder.AddComponentParameter(66, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) => visible = value));
        // The popup context is ignored; the body is always the creation tabs.
        builder.AddComponentParameter(67, "BodyContentTemplate", (RenderFragment<IPopupElementInfo>)(popupContext => renderCreateTabs));
        builder.CloseComponent();
    }

    private void renderHead(RenderTreeBuilder builder)
    {
        // Stamp starts ordered descending, so the newest entries come first.
        builder.OpenComponent<ColumnTemplate>(10);
        builder.AddComponentParameter(11, "Name", "Stamp");
        builder.AddComponentParameter(12, "Header", "Время");
        builder.AddComponentParameter(13, "Ordering", true);
        builder.AddComponentParameter(14, "Direction", OrderDirection.Desc);
        builder.CloseComponent();
        builder.AddMarkupContent(15, "\n");

        builder.OpenComponent<ColumnTemplate>(16);
        builder.AddComponentParameter(17, "Name", "OperationType");
        builder.AddComponentParameter(18, "Header", "Тип");
        builder.AddComponentParameter(19, "Filtering", true);
        builder.AddComponentParameter(20, "FilterType", FilterTypes.Select);
        builder.CloseComponent();
        builder.AddMarkupContent(21, "\n");

        // Owner is filtered by reference; the parameters point the filter at the OwnerID column
        // and at the Name and ID fields of the referenced records.
        builder.OpenComponent<ColumnTemplate>(22);
        builder.AddComponentParameter(23, "Name", "Owner");
        builder.AddComponentParameter(24, "Header", "Владелец");
        builder.AddComponentParameter(25, "Ordering", true);
        builder.AddComponentParameter(26, "Filtering", true);
        builder.AddComponentParameter(27, "FilterType", FilterTypes.Reference);
        builder.AddComponentParameter(28, "FilterColumnLink", "OwnerID");
        builder.AddComponentParameter(29, "FilterFieldName", "Name");
        builder.AddComponentParameter(30, "FilterFieldValue", "ID");
        builder.CloseComponent();
        builder.AddMarkupContent(31, "\n");

        // The change and total columns are plain headers with no ordering or filtering.
        builder.AddMarkupContent(32, "<th>Изменение</th>\n");
        builder.AddMarkupContent(33, "<th>Итог</th>");
    }

    private void renderEmptyLine(RenderTreeBuilder builder)
    {
        builder.OpenElement(35, "td");
        // Colspan 5 spans the three template columns plus the two plain headers, so the loading
        // indicator fills the row.
        builder.AddAttribute(36, "colspan", "5");
        builder.OpenComponent<Loading>(37);
        builder.CloseComponent();
        builder.CloseElement();
    }

    private RenderFragment renderLine(CostBalance line) => builder =>
    {
        builder.OpenElement(39, "td");
        builder.AddContent(40, XDateTime.View(line.Stamp, "dd-MM-yy HH:mm:ss"));
        builder.CloseElement();
        builder.AddMarkupContent(41, "\n");

        builder.OpenElement(42, "td");
        // The link text joins the operation type text and id in brackets, e.g. an OperationId of
        // 42 gives [type text:42].
        builder.AddContent(43, ObjectLinkExt.HLink(line.Link, $"[{ObjectLinkExt.ToText(line.OperationType)}:{line.OperationId}]"));
        builder.CloseElement();
        builder.AddMarkupContent(44, "\n");

        builder.OpenElement(45, "td");
        builder.AddContent(46, line.Owner?.Name);
        builder.CloseElement();
        builder.AddMarkupContent(47, "\n");

        builder.OpenElement(48, "td");
        builder.AddAttribute(49, "class", "sum");
        // Both amounts pass through storage.DisplaySum with the row's currency before formatting,
        // so change and balance display alike.
        builder.AddContent(50, MoneyHtml.Html(storage.DisplaySum(line.ChangeValue, line.Currency), MoneyFormatVariants.Pay, true));
        builder.CloseElement();
        builder.AddMarkupContent(51, "\n");

        builder.OpenElement(52, "td");
        builder.AddAttribute(53, "class", "sum");
        builder.AddContent(54, MoneyHtml.Html(storage.DisplaySum(line.BalanceValue, line.Currency), MoneyFormatVariants.Pay, true));
        builder.CloseElement();
    };

    private void renderActions(RenderTreeBuilder builder)
    {
        builder.OpenElement(56, "button");
        builder.AddAttribute(57, "class", "btn btn-success");
        // The button loads the select lists and then opens the popup.
        builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, createOpen));
        builder.AddMarkupContent(59, "Создать");
        builder.CloseElement();
    }

    private void renderCreateTabs(RenderTreeBuilder builder)
    {
        // The popup body is a tab set: profit calculation and inventory on the first tab, payout
        // accrual on the second.
        builder.OpenComponent<TabsNode>(68);
        builder.AddComponentParameter(69, "ID", "createBalance");
        builder.AddComponentParameter(70, "Class", "pt-3");
        builder.AddComponentParameter(71, "ChildContent", (RenderFragment)(tabs =>
        {
            tabs.OpenComponent<TabNode>(72);
            tabs.AddComponentParameter(73, "Title", "Расчет прибыли");
            tabs.AddComponentParameter(74, "Class", "flex-column");
            tabs.AddComponentParameter(75, "ChildContent", (RenderFragment)renderCostTab);
            tabs.CloseComponent();
            tabs.AddMarkupContent(116, "\n");

            tabs.OpenComponent<TabNode>(117);
            tabs.AddComponentParameter(118, "Title", "Начисление выплат");
            tabs.AddComponentParameter(119, "Class", "flex-column");
            tabs.AddComponentParameter(120, "ChildContent", (RenderFragment)renderDividendTab);
            tabs.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void renderCostTab(RenderTreeBuilder builder)
    {
        builder.OpenElement(76, "div");
        builder.AddAttribute(77, "class", "input-group mb-3 no-gutters");
        builder.AddMarkupContent(78, "<div class=\"input-group-prepend col-sm\"><span class=\"input-group-text col-sm\">Владелец счетов</span></div>\n");

        builder.OpenElement(79, "select");
        builder.AddAttribute(80, "class", "form-control col-sm");
        builder.AddAttribute(81, "id", "createCostOwner");
        builder.AddAttribute(82, "value", BindConverter.FormatValue(createCostOwner));
        // The owner pick is bound to createCostOwner; the blank first option has value 0, so with
        // nothing chosen the repository receives owner 0.
        builder.AddAttribute(83, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => createCostOwner = value, createCostOwner));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(84, "option");
        builder.AddAttribute(85, "value", "0");
        builder.CloseElement();
        // owns stays null until createOpen has loaded it, so only the blank option shows before
        // then.
        if (owns != null)
        {
            foreach (var owner in owns)
            {
                builder.OpenElement(86, "option");
                builder.AddAttribute(87, "value", owner.ID);
                builder.AddContent(88, owner.ID);
                builder.AddContent(89, " ");
                builder.AddContent(90, owner.Name);
                builder.CloseElement();
            }
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.AddMarkupContent(91, "\n");

        builder.OpenElement(92, "div");
        builder.AddAttribute(93, "class");

        // All three buttons use the same owner and share IsCostCreating and createdCost, so one
        // spinner and one error alert serve them all.
        builder.OpenElement(94, "button");
        builder.AddAttribute(95, "class", "btn btn-success");
        builder.AddAttribute(96, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, createCost));
        builder.AddMarkupContent(97, "Расчет прибыли");
        builder.CloseElement();
        builder.AddMarkupContent(98, "\n");

        builder.OpenElement(99, "button");
        builder.AddAttribute(100, "class", "btn btn-success");
        builder.AddAttribute(101, "title", "Инвентаризация с пересчетом стоимости валют по текущей оценке");
        builder.AddAttribute(102, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, createInventory));
        builder.AddMarkupContent(103, "Инвентаризация");
        builder.CloseElement();
        builder.AddMarkupContent(104, "\n");

        builder.OpenElement(105, "button");
        builder.AddAttribute(106, "class", "btn btn-success");
        builder.AddAttribute(107, "title", "Инвентаризация с пересчетом валют снизивших стоимость");
        builder.AddAttribute(108, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, createInventoryNegative));
        builder.AddMarkupContent(109, "Учет падения");
        builder.CloseElement();

        if (IsCostCreating)
        {
            builder.OpenComponent<Loading>(110);
            builder.CloseComponent();
        }
        builder.CloseElement();

        // The alert shows only for a result with a nonzero code; the result is null while a
        // request runs, which hides the previous alert.
        if (createdCost != null && createdCost.Code != 0)
        {
            builder.OpenElement(111, "div");
            builder.AddAttribute(112, "class", "alert alert-danger mt-3");
            builder.AddAttribute(113, "role", "alert");
            builder.AddMarkupContent(114, "Ошибка создания: ");
            builder.AddContent(115, createdCost.Description);
            builder.CloseElement();
        }
    }

    private void renderDividendTab(RenderTreeBuilder builder)
    {
        builder.OpenElement(121, "div");
        builder.AddAttribute(122, "class", "input-group mb-3 no-gutters");
        builder.AddMarkupContent(123, "<div class=\"input-group-prepend col-sm\"><span class=\"input-group-text col-sm\">Настройка выплаты</span></div>\n");

        builder.OpenElement(124, "select");
        builder.AddAttribute(125, "class", "form-control col-sm");
        builder.AddAttribute(126, "value", BindConverter.FormatValue(selectedSet));
        // selectedSet is bound like the owner select; the blank option gives 0.
        builder.AddAttribute(127, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => selectedSet = value, selectedSet));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(128, "option");
        builder.AddAttribute(129, "value", "0");
        builder.CloseElement();
        // sets stays null until createOpen has loaded it.
        if (sets != null)
        {
            foreach (var set in sets)
            {
                builder.OpenElement(130, "option");
                builder.AddAttribute(131, "value", set.ID);
                builder.AddContent(132, set.ID);
                builder.AddContent(133, " ");
                builder.AddContent(134, set.Name);
                builder.CloseElement();
            }
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.AddMarkupContent(135, "\n");

        builder.OpenElement(136, "div");
        builder.AddAttribute(137, "class");

        builder.OpenElement(138, "button");
        builder.AddAttribute(139, "class", "btn btn-success");
        builder.AddAttribute(140, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, createDividend));
        builder.AddMarkupContent(141, "Создать выплату");
        builder.CloseElement();

        if (IsDividendCreating)
        {
            builder.OpenComponent<Loading>(142);
            builder.CloseComponent();
        }
        builder.CloseElement();

        // Payout errors use their own result, so they never appear on the cost tab.
        if (createdDividend != null && createdDividend.Code != 0)
        {
            builder.OpenElement(143, "div");
            builder.AddAttribute(144, "class", "alert alert-danger mt-3");
            builder.AddAttribute(145, "role", "alert");
            builder.AddMarkupContent(146, "Ошибка создания: ");
            builder.AddContent(147, createdDividend.Description);
            builder.CloseElement();
        }
    }
    
    public void Dispose()
    {
        // Stops periodic refreshing when the component is removed; the null check covers disposal
        // before initialization.
        refresher?.Dispose();
    }
    
    protected override void OnInitialized()
    {
        // Refreshing starts at initialization, but Refresh returns early until the table reference
        // is captured.
        refresher = PageRefresh.Run(Refresh,1_500);
    }
    
    [Inject] LocalStorage storage { get; set; }
    [Inject] IManagerRepository repository { get; set; }
    
    public async Task Refresh()
    {
        try
        {
            // Before the first render there is no table to fill.
            if (table == null) return;
            var res = await repository.GetCostBalances(table.Settings);
            // A nonzero code leaves the previous rows in place.
            if (res.Code != 0) return;
            table.Table = res.Value;
            StateHasChanged();
        }
        catch (Exception e)
        {
            // Errors are logged to the console and swallowed, so a failed load leaves the table
            // unchanged and nothing reaches the caller.
            Console.WriteLine("Table refresh error "+e.Message+e.StackTrace);
        }
    }    
    
    private void setStore(PFSTTable<CostBalance> state)
    {
        storage.CostBalances = state;
    }
    private PFSTTable<CostBalance> getStore()  
    {
        return storage.CostBalances;
    }
    
    public CostBalance Selected { get; set; }
    /// <summary>
    /// The row is stored first so Selected is current when the parent callback runs.
    /// </summary>
    private async Task onSelect(CostBalance line)
    {
        Selected = line;
        if (SelectedLine != null) await SelectedLine(line);
    }

    bool IsCostCreating { get; set; }
    Result<CostCalculation> createdCost { get; set; }
    
    private bool visible;

    IEnumerable<Client> owns { get; set; }
    private int createCostOwner { get; set; }
    
    /// <summary>
    /// Both lists are awaited one after the other before the popup is shown, so the selects are
    /// filled when it opens; InvokeAsync runs the rerender through the component's dispatcher.
    /// </summary>
    private async Task createOpen()
    {
        owns = await repository.GetOwnClients();
        sets = await repository.GetDividendSettings();
        visible = true;
        await InvokeAsync(StateHasChanged);
    }
    
    /// <summary>
    /// Clears the previous result so its alert hides, calls the repository with the chosen owner,
    /// and turns any exception into a Result with ErrorCodes.Application and its message, so
    /// createdCost is never null after the try.
    /// </summary>
    private async Task createCost()
    {
        try
        {
            createdCost = null;
            // Blazor rerenders when an async event handler first yields, so the spinner shows
            // while the repository call is awaited.
            IsCostCreating = true;
            createdCost = await repository.CostCreate(createCostOwner);
        }
        catch (Exception e)
        {
            Console.WriteLine("Create "+e.Message);
            createdCost = new Result<CostCalculation> { Code = ErrorCodes.Application, Description = e.Message };
        }

        IsCostCreating = false;
        // On failure the popup stays open and the alert shows Description.
        if (createdCost.Success)
        {
            visible = false;
        }
        await InvokeAsync(StateHasChanged);
    }


    bool IsDividendCreating { get; set; }
    Result<AccrualDividend> createdDividend { get; set; }
    
        
    IEnumerable<AccrualDividendSetting> sets { get; set; }
    private int selectedSet { get; set; }
    
    /// <summary>
    /// Follows the same steps as createCost but with selectedSet, its own busy flag and its own
    /// result, so the cost tab is untouched.
    /// </summary>
    private async Task createDividend()
    {
        try
        {
            createdDividend = null;
            IsDividendCreating = true;
            createdDividend = await repository.DividendCreate(selectedSet);
        }
        catch (Exception e)
        {
            Console.WriteLine("Create "+e.Message);
            createdDividend = new Result<AccrualDividend> { Code = ErrorCodes.Application, Description = e.Message };
        }

        IsDividendCreating = false;
        // A zero code closes the popup; otherwise the payout tab shows the error text.
        if (createdDividend.Code == 0)
        {
            visible = false;
        }
        StateHasChanged();
    }
    
    private async Task createInventory()
    {
        try
        {
            createdCost = null;
            IsCostCreating = true;
            // Buy is the variant whose button title describes recounting currency cost at the
            // current valuation.
            createdCost = await repository.InventoryCreate(createCostOwner, CostCalculationTypes.Buy);
        }
        catch (Exception e)
        {
            Console.WriteLine("Create "+e.Message);
            createdCost = new Result<CostCalculation> { Code = ErrorCodes.Application, Description = e.Message };
        }

        IsCostCreating = false;
        // The popup closes only on a zero code; any other result keeps it open with the shared
        // cost alert.
        if (createdCost.Code == 0)
        {
            visible = false;
        }
        StateHasChanged();
    }
    
    private async Task createInventoryNegative()
    {
        try
        {
            createdCost = null;
            IsCostCreating = true;
            // Sell is the variant whose button title describes recounting only currencies whose
            // value has fallen.
            createdCost = await repository.InventoryCreate(createCostOwner, CostCalculationTypes.Sell);
        }
        catch (Exception e)
        {
            Console.WriteLine("Create "+e.Message);
            createdCost = new Result<CostCalculation> { Code = ErrorCodes.Application, Description = e.Message };
        }

        IsCostCreating = false;
        if (createdCost.Code == 0)
        {
            visible = false;
        }
        StateHasChanged();
    }
    
    
}
