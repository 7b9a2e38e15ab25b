/*
 * Shows one exchange, picked by the numeric route id, with its details, its state history and the
 * next states listed in the loaded data, and lets an operator move it to one of them.
 * OnInitialized hands refresh to Templates.PageRefresh.Run. refresh loads the exchange from the
 * repository and passes it to update, and the state-change and PIN handlers feed their responses
 * through the same update. Most state changes go through the DialogPIN: changeState stores the
 * target in newState and opens the dialog, and the dialog's submit calls pinSubmit. The dialog and
 * black-list components are reached through references captured while rendering, so their handlers
 * work only after the first render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using manager.client.Shared;
using shared;
using templates;

namespace manager.client.Pages;

[Route("/manage/{id}")]
public class ManagePage: ComponentBase, IDisposable
{
    [Inject] private BrowserService browser { get; set; }
    [Inject] private NavigationManager UriHelper { get; set; }
    [Inject] private IJSRuntime jsRuntime { get; set; }

    /// <summary>
    /// Every int.Parse(id) here needs this to be a decimal integer, and the title parses it on
    /// every render.
    /// </summary>
    [Parameter]
    public string id { get; set; }
        
    /// <summary>
    /// Stays null until the first non-null result reaches update, so rendering reads it only
    /// through null checks.
    /// </summary>
    private ExchangeManage? exchangeManage { get; set; }

    /// <summary>
    /// The handle returned by PageRefresh.Run is kept only so Dispose can dispose it when the page
    /// is removed.
    /// </summary>
    private Templates.PageRefresh? refresher;

    [Inject]
    IManagerRepository repository { get; set; }
    
    string pinSummary { get; set; }
    /// <summary>
    /// The target state chosen in changeState. The dialog text and pinSubmit both read it, so it
    /// must be set before the dialog opens.
    /// </summary>
    ExchangeStates newState { get; set; }
    /// <summary>
    /// Filled by the reference capture in BuildRenderTree and null before the first render.
    /// </summary>
    DialogPIN exchangeStatePIN { get; set; }
    
    public void Dispose()
    {
        refresher?.Dispose();
    }
    
    /// <summary>
    /// Makes the automatic black-list popup in update appear at most once per page instance.
    /// </summary>
    bool blackListShowed;

    /// <summary>
    /// True when the browser was wider than 1300 at initialization. It chooses between the two
    /// column layouts.
    /// </summary>
    bool wide;

    /// <summary>
    /// Sequence numbers are fixed per source position, not per item, which the renderer's diffing
    /// expects. The NextActions loop reuses 43 to 46 for every button.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Templates.PageTemplate>(0);
        builder.AddAttribute(1, "Title", (RenderFragment)(title =>
        {
            title.AddMarkupContent(2, "\n        Обмен № ");
            title.OpenElement(3, "strong");
            title.AddContent(4, Exchange.BaseToClientID(int.Parse(id)));
            title.CloseElement();
            title.AddMarkupContent(5, "\n        статус ");
            title.OpenElement(6, "strong");
            // Before any data arrives, the status slot renders an empty MarkupString.
            title.AddContent(7, exchangeManage?.Exchange != null
                ? XExchangeState.Html(exchangeManage.Exchange.State)
                : default(MarkupString));
            title.CloseElement();
        }));
        builder.AddAttribute(8, "Actions", (RenderFragment)(actions =>
        {
            actions.OpenElement(9, "span");
            actions.AddAttribute(10, "class", "oi oi-circle-x small-btn text-danger btn btn-outline-secondary mr-2");
            actions.AddAttribute(11, "style", "line-height:1.5");
            actions.AddAttribute(12, "aria-hidden", "true");
            actions.AddAttribute(13, "title", "В черный список");
            actions.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, toBlacklist));
            actions.CloseElement();
            actions.AddMarkupContent(15, "\n        ");
            actions.OpenElement(16, "button");
            actions.AddAttribute(17, "class", "btn btn-primary");
            actions.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UriHelper.NavigateTo("/authphoto/" + id)));
            actions.AddMarkupContent(19, "Авторизация");
            actions.CloseElement();
        }));
        builder.AddAttribute(20, "Content", (RenderFragment)(content =>
        {
            content.OpenElement(21, "div");
            content.AddAttribute(22, "class", "row no-gutters");
            // The wide layout gives info 8, history 2 and actions 2 columns, which sum to 12. The
            // narrow layout gives info 9 and actions 3, also 12, and stacks the history under the
            // actions.
            if (wide)
            {
                content.OpenElement(23, "div");
                content.AddAttribute(24, "class", "col-sm-8 pr-3");
                content.OpenComponent<ExchangeInfo>(25);
                content.AddComponentParameter(26, "Exchange", exchangeManage?.Exchange);
                content.CloseComponent();
                content.CloseElement();
                content.AddMarkupContent(27, "\n                ");
                content.OpenElement(28, "div");
                content.AddAttribute(29, "class", "col-sm-2");
                content.OpenComponent<ExchangeStateHistory>(30);
                content.AddComponentParameter(31, "Exchange", exchangeManage?.Exchange);
                content.CloseComponent();
                content.CloseElement();
            }
            else
            {
                content.OpenElement(32, "div");
                content.AddAttribute(33, "class", "col-sm-9");
                content.OpenComponent<ExchangeInfo>(34);
                content.AddComponentParameter(35, "Exchange", exchangeManage?.Exchange);
                content.CloseComponent();
                content.CloseElement();
            }

            content.OpenElement(36, "div");
            content.AddAttribute(37, "class", "pl-3 exchange-manage-actions " + (wide ? "col-sm-2" : "col-sm-3"));
            content.OpenComponent<NavLink>(38);
            content.AddComponentParameter(39, "class", "btn btn-outline-secondary");
            content.AddComponentParameter(40, "href", "active");
            content.AddAttribute(41, "ChildContent", (RenderFragment)(link => link.AddMarkupContent(42, "Возврат в список")));
            content.CloseComponent();
            // A null or empty NextActions hides both the state buttons and the recalculation
            // button.
            if (exchangeManage?.NextActions?.Count > 0)
            {
                foreach (var action in exchangeManage.NextActions)
                {
                    content.OpenElement(43, "button");
                    content.AddAttribute(44, "class", "btn mt-2 " + classExchangeState(action));
                    // Each lambda captures its own action, because a foreach variable is new on
                    // each iteration.
                    content.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await changeState(action)));
                    content.AddContent(46, XExchangeStates.ToText(action));
                    content.CloseElement();
                }

                content.OpenElement(47, "button");
                content.AddAttribute(48, "class", "btn mt-4  btn-dark");
                content.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, recalcByTasks));
                content.AddMarkupContent(50, "Пересчет по задачам");
                content.CloseElement();
            }

            if (!wide)
            {
                content.OpenElement(51, "div");
                content.AddAttribute(52, "class", "mt-3");
                content.OpenComponent<ExchangeStateHistory>(53);
                content.AddComponentParameter(54, "Exchange", exchangeManage?.Exchange);
                content.CloseComponent();
                content.CloseElement();
            }

            content.CloseElement();
            content.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(55, "\n\n");

        builder.OpenComponent<DialogPIN>(56);
        builder.AddComponentParameter(57, "ID", "exchangeState");
        builder.AddComponentParameter(58, "OnSubmit", (Func<string, Task<Result>>)pinSubmit);
        builder.AddAttribute(59, "HeadLine", (RenderFragment)(head =>
            head.AddMarkupContent(60, "\n        Введите PIN для сохранения корректировки\n    ")));
        builder.AddAttribute(61, "Content", (RenderFragment)(dialog =>
        {
            dialog.OpenElement(62, "p");
            dialog.AddAttribute(63, "class", "dlg-main");
            dialog.AddMarkupContent(64, "Новый статус: ");
            dialog.AddContent(65, XExchangeStates.ToText(newState));
            dialog.CloseElement();
            if (exchangeManage != null && exchangeManage.Exchange != null)
            {
                dialog.OpenElement(66, "p");
                dialog.AddAttribute(67, "class", "dlg-desc");
                dialog.AddContent(68, exchangeManage.Exchange.InPaySystem.Name);
                dialog.AddContent(69, " ");
                dialog.OpenElement(70, "span");
                dialog.AddContent(71, MoneyHtml.Html(exchangeManage.Exchange.InSum, MoneyFormatVariants.Pay, true));
                dialog.CloseElement();
                dialog.CloseElement();
                dialog.AddMarkupContent(72, "\n            ");
                dialog.OpenElement(73, "p");
                dialog.AddAttribute(74, "class", "dlg-desc");
                dialog.AddMarkupContent(75, "на ");
                dialog.AddContent(76, exchangeManage.Exchange.OutPaySystem.Name);
                dialog.AddContent(77, " ");
                dialog.OpenElement(78, "span");
                dialog.AddContent(79, MoneyHtml.Html(exchangeManage.Exchange.OutSum, MoneyFormatVariants.Pay, true));
                dialog.CloseElement();
                dialog.CloseElement();
            }

            dialog.OpenElement(80, "p");
            dialog.AddAttribute(81, "class", "dlg-desc");
            dialog.AddContent(82, pinSummary);
            dialog.CloseElement();
        }));
        // changeState relies on this captured reference to open the PIN dialog.
        builder.AddComponentReferenceCapture(83, value => exchangeStatePIN = (DialogPIN)value);
        builder.CloseComponent();
        builder.AddMarkupContent(84, "\n");

        builder.OpenComponent<BlackListAdd>(85);
        builder.AddComponentParameter(86, "id", id);
        // update and toBlacklist can open blackListAdd only after this capture has run.
        builder.AddComponentReferenceCapture(87, value => blackListAdd = (BlackListAdd)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// This runs before OnInitializedAsync, so refreshing starts while the width is still being
    /// read. Until then wide is false and the narrow layout is used.
    /// </summary>
    protected override void OnInitialized()
    {
        blackListShowed = false;
        refresher = Templates.PageRefresh.Run(refresh, 1500);
    }    
    
    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        // The width is read once. For example, 1280 gives the narrow layout, and later resizing
        // does not switch it.
        var browserDimension = await browser.GetDimensions();
        wide = browserDimension.Width > 1300;
        Console.WriteLine($"Check width {browserDimension.Width} - {wide}");
    }
    
    /// <summary>
    /// Any repository or parse exception is written to the console, and the current data stays on
    /// screen.
    /// </summary>
    protected async Task refresh()
    {
        try
        {
            var res = await repository.GetExchangeManage(int.Parse(id));
            await update(res);
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }

    protected async Task update(ExchangeManage? res)
    {
        try
        {
            if (res == null)
                return;
            // A result without Exchange keeps the exchange already loaded, so the details do not
            // go blank between loads.
            if (res.Exchange == null && exchangeManage != null)
                res.Exchange = exchangeManage.Exchange;
            exchangeManage = res;
            // The black list opens in "list" mode once, on the first result whose exchange has
            // black notes.
            if (!blackListShowed)
            {
                if (res.Exchange.BlackNotes?.Count > 0)
                {
                    await blackListAdd.Open("list");
                    blackListShowed = true;
                }
            }

            // Every update with a non-Success code opens the JS error modal with the code and
            // description, whether the result came from polling or from a state change.
            if (exchangeManage.Code != ExchangeCreateCodes.Success)
                await jsRuntime.InvokeAsync<bool>("JsFunctions.showModal",
                        "Ошибка изменения заявки", exchangeManage.Code, exchangeManage.Description);

            // update is also reached from refresh, which is not a UI event handler, so the
            // re-render is requested here.
            StateHasChanged();
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }

    async Task changeState(ExchangeStates state)
    {
        newState = state;
        // AuthenticationSuccess is applied at once with the fixed PIN "00". Every other target
        // waits for the PIN dialog.
        if (state == ExchangeStates.AuthenticationSuccess)
        {
            var exchange = await repository.ExchangeChangeState(int.Parse(id), state, "00");
            await update(exchange); 
        } else
         await exchangeStatePIN.Open();
    }    
    
    /// <summary>
    /// The dialog calls this with the entered PIN, and the target state comes from newState. The
    /// response code is narrowed to short for the Result returned to the dialog.
    /// </summary>
    async Task<Result> pinSubmit(string PIN)
    {
        var res = await repository.ExchangeChangeState(int.Parse(id), newState, PIN);
        await update(res);
        return new Result((short)res.Code, res.Description);
     }

    /// <summary>
    /// Code 0 replaces the shown exchange with the recalculated one. Any other code leaves the page
    /// unchanged and shows no message.
    /// </summary>
    async Task recalcByTasks()
    {
        var res = await repository.RecalcByOutTasks(int.Parse(this.id));
        if (res.Code==0)
        {
            exchangeManage.Exchange = res.Value;
            StateHasChanged();
        }
    }
    
    /// <summary>
    /// Maps a target state to a Bootstrap button colour, and any state not listed keeps
    /// btn-secondary. For example, WaitingCustomerPay gives btn-warning and Blocked gives
    /// btn-success.
    /// </summary>
    string classExchangeState(ExchangeStates state)
    {
        string c = "btn-secondary";
        switch(state)
        {
            case ExchangeStates.CreateCommand:
            case ExchangeStates.Created:
            case ExchangeStates.ResponseFailure:
                    c = "btn-secondary";
                break;
            case ExchangeStates.CreatePaySystemRequest:
            case ExchangeStates.PaySystemRequestCreated:
            case ExchangeStates.RequestPaySystemChecked:
                    c = "btn-primary";
                break;
            case ExchangeStates.WaitingCustomerPay:
            case ExchangeStates.WaitingForAdditionalPayment:
            case ExchangeStates.WaitingCompensation:
            case ExchangeStates.PayBillSuccess:
            case ExchangeStates.CreateMoneyReserve:
                    c = "btn-warning";
                break;
            case ExchangeStates.ReservationNotCreated:
            case ExchangeStates.CheckReserveFailed:
                    c = "btn-info";
                break;
            case ExchangeStates.RequestChanged:
                    c = "btn-danger";
                break;
            case ExchangeStates.WalletNotApproved:
            case ExchangeStates.WalletSumLowApproved:
            case ExchangeStates.SenderWalletNotApproved:
            case ExchangeStates.FirstDateExchange:
                    c = "btn-danger";
                break;
            case ExchangeStates.AuthenticationRequired:
                    c = "btn-success";
                break;
            case ExchangeStates.DataErrorExchange:
            case ExchangeStates.SystemError:
            case ExchangeStates.ExchangeControlError:
                    c = "btn-warning";
                break;
            case ExchangeStates.InsufficientMoney:
            case ExchangeStates.AbortedByUser:
            case ExchangeStates.AbortedBySystem:
            case ExchangeStates.BotConfiguration:
            case ExchangeStates.RequestFailure:
                    c = "btn-danger";
                break;
            case ExchangeStates.AuthenticationSuccess:
                    c = "btn-info";
                break;
            case ExchangeStates.Blocked:
                    c = "btn-success";
                break;
            case ExchangeStates.Failed:
            case ExchangeStates.PaySystemNotConfigured:
            case ExchangeStates.PayoutFailed:
                    c = "btn-danger";
                break;
        };
        return c;
    }

    /// <summary>
    /// Opens the black list in "add" mode, unlike the automatic "list" mode used in update.
    /// </summary>
    async Task toBlacklist()
    {
       await blackListAdd.Open("add");
    }
    
    BlackListAdd? blackListAdd;
 }
