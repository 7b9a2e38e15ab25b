/*
 * Blazor component that renders one exchange as a list: editable notes, client and manager, the
 * incoming and outgoing sides with their transfer tasks, authorization tasks and a profit table.
 * Each time parameters are set, it reloads the profit figures and the currency direction from the
 * repository. The markup is built by hand in BuildRenderTree, and each section sits in its own
 * region so that its sequence numbers start at zero. Manual tasks hand a Transfer to the
 * /transfercreate page through LocalStorage.ManualTransfer: incoming tasks do so directly, and
 * outgoing ones only after a PIN-confirmed lock and exchange state change. A popup removes the
 * manager binding and replaces the exchange with the copy the server returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Blazor;
using manager.client.Templates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using shared;
using templates;
using static templates.XString;

namespace manager.client.Shared
{
    public class ExchangeInfo : ComponentBase, IDisposable
    {
        /// <summary>
        /// Custom numeric formats. The single 0 keeps one integer digit, and trailing zeros after
        /// the point are dropped, so 2.50m prints as "2.5" and 3m as "3". Rates allow up to 18
        /// decimals, prices six and percents two, and extra digits are rounded; for example,
        /// 123.4567891 with PriceFormat gives "123.456789".
        /// </summary>
        const string RateFormat = "###########0.##################";
        const string PriceFormat = "###########0.######";
        const string PercentFormat = "##0.##";

        /// <summary>
        /// Exchange being shown. While it is null, the Loading placeholder is drawn and refresh
        /// does nothing; clearManagerContinue may replace it with the server's copy.
        /// </summary>
        [Parameter]
        public Exchange Exchange { get; set; }

        [Inject]
        IManagerRepository repository { get; set; }
        [Inject]
        LocalStorage storage { get; set; }

        Templates.PageRefresh refresher;
        /// <summary>
        /// Profit figures from GetExchangeProfit. While this is null, the profit table is left out.
        /// </summary>
        ExchangeProfit profitCalc;
        /// <summary>
        /// Direction between the in and out currencies. Its Source.Info and Dest.Info prices feed
        /// the estimates on each side, and each estimate is hidden when its price is absent.
        /// </summary>
        CourseCalc Course { get; set; }

        /// <summary>
        /// Assigned by the reference capture in BuildRenderTree; openTransfer uses it to show a
        /// transfer.
        /// </summary>
        TransferDialog transferDialog;

        /// <summary>
        /// Runs on first load and whenever the parent passes parameters again, so a new Exchange
        /// gets its profit and direction reloaded.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await refresh();
        }

        public void Dispose()
        {

        }

        /// <summary>
        /// Fetches profit first and then direction, one call after the other. A result without
        /// Success leaves its field as it was, so data from an earlier load stays on screen.
        /// Exceptions are written to the console and swallowed, and in that case StateHasChanged is
        /// not reached.
        /// </summary>
        async Task refresh()
        {
            try
            {
                // The calls below need Exchange.ID and both currency ids, so nothing is loaded
                // while the component is still in its loading state.
                if (Exchange == null) return;

                var profitResult = await repository.GetExchangeProfit(Exchange.ID);
                if (profitResult.Success)
                    profitCalc = profitResult.Value;

                var curDir = await repository.GetDirection(Exchange.InCurrencyID, Exchange.OutCurrencyID);
                if (curDir.Success)
                    Course = curDir.Value;

                StateHasChanged();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Opens the shared TransferDialog. It is used by transfer links under tasks that are not
        /// of the side's manual type, and by every authorization row.
        /// </summary>
        async Task openTransfer(Transfer transfer)
        {
            await transferDialog.Open(transfer);
        }

        /// <summary>
        /// Handler for transfers under a manual task. The transfer is reattached to its task, both
        /// account extras are deserialized, and the transfer is stored in storage.ManualTransfer
        /// before navigating, so the create page finds it there when it loads.
        /// </summary>
        void editTransfer(Transfer transfer, TransferTask task)
        {
            transfer.Task = task;
            transfer.Task.Source?.DeserializeExtInfo();
            transfer.Task.Dest?.DeserializeExtInfo();
            storage.ManualTransfer = transfer;
            repository.Go("/transfercreate");
        }

        /// <summary>
        /// Same handover as editTransfer, but with a new empty Transfer. It serves the
        /// add-operation button of an incoming manual task.
        /// </summary>
        void createTransfer(TransferTask task)
        {
            task.Source?.DeserializeExtInfo();
            task.Dest?.DeserializeExtInfo();
            storage.ManualTransfer = new Transfer() { Task = task };
            repository.Go("/transfercreate");
        }

        [Inject]
        BrowserService browser { get; set; }

        /// <summary>
        /// Task chosen for manual sending. It has to be set before the PIN dialog opens, because
        /// both the dialog's Content and sendTransferContinue read it.
        /// </summary>
        TransferTask? sendingTask { get; set; }
        DialogPIN? transferSendPIN;

        /// <summary>
        /// First step of sending: remember the task, then open the PIN dialog. Submitting the
        /// dialog calls sendTransferContinue with the entered PIN.
        /// </summary>
        async Task sendTransfer(TransferTask task)
        {
            sendingTask = task;
            await transferSendPIN.Open();
        }

        /// <summary>
        /// Second step: lock the task for the sender, then move the exchange to Recheck, passing
        /// the PIN to both calls. Only when both succeed is the task handed to /transfercreate. If
        /// the lock passed but the exchange call did not, the returned Result carries that call's
        /// code and description. Exceptions trigger a rerender and come back wrapped in a Result.
        /// </summary>
        async Task<templates.Result> sendTransferContinue(string pin)
        {
            try
            {
                // The PIN goes along with the state change. A failed lock result is handed
                // back to the dialog unchanged, so the dialog can show its code and message.
                var resultLock = await repository.TaskChangeState(sendingTask.ID, TransferTaskStates.lockedForSender, pin: pin);
                if (resultLock.Success)
                {
                    // ExchangeID is read with .Value, so the task has to belong to an exchange. By
                    // this point the task lock has already been applied on the server.
                    var callSend = await repository.ExchangeChangeState(sendingTask.ExchangeID.Value, ExchangeStates.Recheck, pin);
                    if (callSend.Code == ExchangeCreateCodes.Success)
                    {
                        // The account extras are deserialized before the task is stored for the
                        // create page, which expects Source and Dest to be expanded. As in
                        // createTransfer, Source and Dest may be null here, so they are guarded.
                        sendingTask.Source?.DeserializeExtInfo();
                        sendingTask.Dest?.DeserializeExtInfo();
                        storage.ManualTransfer = new Transfer() { Task = sendingTask };
                        repository.Go("/transfercreate");

                        return templates.Result.Ok;
                    }
                    else
                        return new templates.Result((short)callSend.Code, callSend.Description);
                }
                else
                    return resultLock;
            }
            catch (Exception exp)
            {
                // StateHasChanged is dispatched through InvokeAsync so that it runs on the
                // component's renderer context.
                await InvokeAsync(StateHasChanged);
                return new templates.Result(exp);
            }

        }

        #region Clear manager

        /// <summary>
        /// Bound to the notes textarea. Reading gives "" when there is no exchange or no
        /// description. Writing updates the local model and starts ExchangeUpdateDesc without
        /// awaiting it, so the setter returns at once. With no exchange, the value is dropped.
        /// </summary>
        string Description
        {
            get { return Exchange?.Description ?? ""; }
            set
            {
                if (Exchange != null)
                {
                    Exchange.Description = value;
                    repository.ExchangeUpdateDesc(Exchange.ID, value);
                }
            }
        }

        /// <summary>
        /// Visibility of the clear-manager popup. clearManager sets it; it is cleared after a
        /// successful clear or when the popup reports VisibleChanged.
        /// </summary>
        bool clearManagerVisible = false;
        /// <summary>
        /// Last answer from ExchangeClearManager, shown by ErrorResultMessage inside the popup
        /// body.
        /// </summary>
        templates.Result<Exchange>? clearManagerAnswer;

        /// <summary>
        /// Only opens the confirmation popup; the server call waits for the footer button.
        /// </summary>
        async Task clearManager()
        {
            clearManagerVisible = true;
            StateHasChanged();
        }

        /// <summary>
        /// Calls ExchangeClearManager. Code 0 replaces Exchange with the returned copy and closes
        /// the popup. Any other code keeps the popup open with the answer shown, and an exception
        /// becomes Code -1000 carrying its message. The component rerenders in every case.
        /// </summary>
        async Task clearManagerContinue()
        {
            try
            {
                clearManagerAnswer = await repository.ExchangeClearManager(Exchange.ID);
                if (clearManagerAnswer.Code == 0)
                {
                    Exchange = clearManagerAnswer.Value;
                    clearManagerVisible = false;
                }
            }
            catch (Exception exp)
            {
                clearManagerAnswer = new templates.Result<Exchange> { Code = -1000, Description = exp.Message };
            }
            StateHasChanged();
        }

        #endregion

        #region Layout

        /// <summary>
        /// Draws the container first, then the three dialogs after it. The dialogs are rendered
        /// even while Exchange is null, so their references are captured before any row link or
        /// button that uses them can exist. Authorization tasks appear only when at least one
        /// undeleted Authorization task exists, and the profit table only when profitCalc is set.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "exchange-info d-flex");
            if (Exchange == null)
            {
                builder.OpenComponent<Loading>(2);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(3, "ul");
                builder.AddAttribute(4, "class", "list-group list-group-flush flex-fill");
                renderPart(builder, 5, renderNotes);
                renderPart(builder, 6, renderClient);
                renderPart(builder, 7, renderIncoming);
                renderPart(builder, 8, renderOutgoing);
                // Count on a null list gives null, and null > 0 is false, so an absent task list
                // hides the authorization section.
                if (Exchange.TransferTasks?.Count(isAuthTask) > 0)
                    renderPart(builder, 9, renderAuthTasks);
                if (profitCalc != null)
                    renderPart(builder, 10, renderProfit);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenComponent<TransferDialog>(11);
            builder.AddComponentReferenceCapture(12, value => transferDialog = (TransferDialog)value);
            builder.CloseComponent();

            builder.OpenComponent<DialogPIN>(13);
            builder.AddComponentParameter(14, "ID", "transferSend");
            // Submitting the PIN runs sendTransferContinue.
            builder.AddComponentParameter(15, "OnSubmit", new Func<string, Task<templates.Result>>(sendTransferContinue));
            builder.AddComponentParameter(16, "HeadLine", (RenderFragment)(head =>
            {
                head.AddMarkupContent(0, "Введите PIN ручной отправки платежа");
            }));
            // Content is read at render time, so it shows the ID of whatever task sendingTask
            // holds at that moment.
            builder.AddComponentParameter(17, "Content", (RenderFragment)(content =>
            {
                content.OpenElement(0, "p");
                content.AddAttribute(1, "class", "dlg-main");
                content.AddMarkupContent(2, "Для задачи: ");
                content.AddContent(3, sendingTask?.ID);
                content.CloseElement();
            }));
            builder.AddComponentReferenceCapture(18, value => transferSendPIN = (DialogPIN)value);
            builder.CloseComponent();

            builder.OpenComponent<DxPopup>(19);
            builder.AddComponentParameter(20, "HeaderText", "Очистка привязки");
            builder.AddComponentParameter(21, "CssClass", "big-popup h-85");
            builder.AddComponentParameter(22, "ShowFooter", true);
            builder.AddComponentParameter(23, "Visible", clearManagerVisible);
            // Keeps clearManagerVisible in step when the popup closes on its own, so the next
            // render does not reopen it.
            builder.AddComponentParameter(24, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => clearManagerVisible = value));
            builder.AddComponentParameter(25, "BodyContentTemplate", (RenderFragment<IPopupElementInfo>)(popupContext => body =>
            {
                body.AddMarkupContent(0, "<p>Удалить текущую привязку этого обмена к менеджеру?</p>");
                body.OpenComponent<ErrorResultMessage>(1);
                body.AddComponentParameter(2, "Response", clearManagerAnswer);
                body.AddComponentParameter(3, "Css", "mb-3");
                body.CloseComponent();
            }));
            builder.AddComponentParameter(26, "FooterContentTemplate", (RenderFragment<IPopupElementInfo>)(popupContext => footer =>
            {
                footer.OpenElement(0, "button");
                footer.AddAttribute(1, "class", "btn btn-danger");
                // The footer button is the only place that calls clearManagerContinue.
                footer.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(clearManagerContinue)));
                footer.AddMarkupContent(3, "Очистить");
                footer.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps a section in its own region, so the section numbers its frames from 0 without
        /// clashing with the caller's sequence numbers. Inside loops, the same sequence number is
        /// reused for each item.
        /// </summary>
        static void renderPart(RenderTreeBuilder builder, int sequence, Action<RenderTreeBuilder> part)
        {
            builder.OpenRegion(sequence);
            part(builder);
            builder.CloseRegion();
        }

        /// <summary>
        /// Undeleted authorization tasks. The predicate decides both whether the section shows and
        /// which rows it lists.
        /// </summary>
        static bool isAuthTask(TransferTask t) => !t.Deleted && t.Type == TransferTaskTypes.Authorization;

        /// <summary>
        /// Returns null for an absent account or record. Otherwise the record goes through Left
        /// with a length of 40, for the narrow cells of the side task tables.
        /// </summary>
        static string shortRecord(PaySysAccount account) => account?.Record == null ? null : Left(account.Record, 40, "");

        /// <summary>
        /// Notes textarea with a manual two-way binding: value is formatted from Description, and
        /// the change binder writes back through the Description setter, which also saves it.
        /// </summary>
        void renderNotes(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "class", "list-group-item d-flex justify-content-between lh-condensed p-0");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "input-group");
            builder.OpenElement(4, "textarea");
            builder.AddAttribute(5, "rows", "2");
            builder.AddAttribute(6, "class", "form-control");
            builder.AddAttribute(7, "placeholder", "Примечания");
            builder.AddAttribute(8, "aria-label", "");
            builder.AddAttribute(9, "value", BindConverter.FormatValue(Description));
            builder.AddAttribute(10, "onchange", EventCallback.Factory.CreateBinder(this, value => Description = value, Description));
            // Tells the renderer that the browser changes value itself, so diffing respects what
            // the user typed.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Client and manager item. The client is a link labelled with its name, or with its ID
        /// when the name is blank, for example "[12345]", with the IP below it. At most the first
        /// two contacts are shown. The clear icon appears only when a manager is bound.
        /// </summary>
        void renderClient(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "class", "list-group-item d-flex justify-content-between lh-condensed px-0");
            builder.AddAttribute(2, "style", "border-top: none;");
            builder.AddMarkupContent(3, "<div><h6 class=\"mb-0\">Клиент</h6>\n<small class=\"text-muted\">Логин или ид / IP</small></div>");
            builder.OpenElement(4, "div");
            builder.OpenElement(5, "strong");
            var clientName = string.IsNullOrWhiteSpace(Exchange.Client.Name) ? Exchange.Client.ID.ToString() : Exchange.Client.Name;
            builder.AddContent(6, ObjectLinkExt.HLink(Exchange.Client.Link, "[" + clientName + "]"));
            builder.CloseElement();
            builder.AddMarkupContent(7, "<br>");
            builder.OpenElement(8, "small");
            builder.AddAttribute(9, "class", "text-muted");
            builder.AddContent(10, Exchange.ClientAddress?.IPAddr);
            builder.CloseElement();
            builder.CloseElement();
            if (Exchange.Contacts?.Count > 0)
            {
                builder.OpenElement(11, "div");
                builder.OpenElement(12, "small");
                builder.AddAttribute(13, "class", "text-muted");
                builder.AddContent(14, Exchange.Contacts[0].Presentation);
                builder.CloseElement();
                if (Exchange.Contacts?.Count > 1)
                {
                    builder.AddMarkupContent(15, "<br>");
                    builder.OpenElement(16, "small");
                    builder.AddAttribute(17, "class", "text-muted");
                    builder.AddContent(18, Exchange.Contacts[1].Presentation);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.AddMarkupContent(19, "<div><h6 class=\"mb-0\">Менеджер</h6>\n<small class=\"text-muted\">Ответственный за обмен</small></div>");
            builder.OpenElement(20, "strong");
            builder.AddContent(21, Exchange.Manager?.Name);
            if (Exchange.Manager != null)
            {
                builder.OpenElement(22, "span");
                builder.AddAttribute(23, "title", "Убрать привязку к менеджеру");
                builder.AddAttribute(24, "class", "clear-manager ml-2 my-auto oi oi-circle-x");
                builder.AddAttribute(25, "aria-hidden", "true");
                builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(clearManager)));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Header shared by both sides: the currency icon, a bold title with a muted caption, and a
        /// state icon. The state icon is a green flash when paySystem.Active is true and a red
        /// pause otherwise. The caption is inserted as raw markup.
        /// </summary>
        void renderSideHeader(RenderTreeBuilder builder, Currency currency, PaySysInfo paySystem, string title, string caption)
        {
            builder.OpenComponent<CurImg>(0);
            builder.AddComponentParameter(1, "Class", "ps-icon2 mr-3");
            builder.AddComponentParameter(2, "Currency", currency);
            builder.AddComponentParameter(3, "System", paySystem);
            builder.CloseComponent();
            builder.OpenElement(4, "div");
            builder.OpenElement(5, "h6");
            builder.AddAttribute(6, "class", "mb-0");
            builder.OpenElement(7, "strong");
            builder.AddContent(8, title);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(9, "<small class=\"text-muted\">" + caption + "</small>");
            builder.CloseElement();
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "mx-2 oi " + (paySystem.Active ? "oi-flash text-success" : "oi-media-pause text-danger"));
            builder.AddAttribute(12, "title", paySystem.Active ? "Платежка в активном состоянии" : "Платежи приостановлены");
            builder.AddAttribute(13, "aria-hidden", "true");
            builder.CloseElement();
        }

        /// <summary>
        /// Two muted spans: the commission drawn by FeeView, then the label followed by the sum
        /// formatted as payment money.
        /// </summary>
        void renderFee(RenderTreeBuilder builder, decimal commission, Currency currency, string label, decimal sum)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "text-muted ml-2");
            builder.AddMarkupContent(2, "<small>Комиссия: </small>");
            builder.OpenComponent<FeeView>(3);
            builder.AddComponentParameter(4, "Amount", commission);
            builder.AddComponentParameter(5, "Currency", currency);
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "text-muted ml-2");
            builder.AddMarkupContent(8, "<small>" + label + "</small>");
            builder.AddContent(9, MoneyHtml.Html(new Money(sum, currency), MoneyFormatVariants.Pay, false));
            builder.CloseElement();
        }

        /// <summary>
        /// Incoming side: the header, a line with fee and estimate, the highlighted sum box, and
        /// then the incoming task table.
        /// </summary>
        void renderIncoming(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "class", "list-group-item d-flex lh-condensed px-0");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "flex-fill flex-column");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "d-flex mb-2 align-items-center");
            // Payments that come in from the Balance pay system get the "Вывод: " prefix in front
            // of the currency name.
            var title = (Exchange.InPaySystemID == PaySystemIds.Balance ? "Вывод: " : "") + Exchange.InCurrency.AdminName;
            renderPart(builder, 6, b => renderSideHeader(b, Exchange.InCurrency, Exchange.InPaySystem, title, "Получаем"));

            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "flex-shrink-1 text-muted");
            if (Exchange.InCommission > 0)
            {
                // The commission counts into the shown sum only when the currency has no separate
                // FeeCurrencyID. Example: InSumValue 100, InCommission 2, no fee currency. With
                // AvgInpayCommission above zero the line reads "Получаем" 98, otherwise "Платит"
                // 102. With a fee currency, both variants show 100.
                var fee = Exchange.InCurrency.FeeCurrencyID == null ? Exchange.InCommission : 0m;
                if (Exchange.InCurrency.AvgInpayCommission > 0)
                    renderPart(builder, 9, b => renderFee(b, Exchange.InCommission, Exchange.InCurrency, "Получаем: ", Exchange.InSumValue - fee));
                else
                    renderPart(builder, 10, b => renderFee(b, Exchange.InCommission, Exchange.InCurrency, "Платит: ", Exchange.InSumValue + fee));
            }
            if (Course?.Source?.Info != null)
            {
                var price = Course.Source.Info;
                builder.OpenElement(11, "span");
                builder.AddAttribute(12, "class", "ml-2");
                builder.AddMarkupContent(13, "<small>Оценка: </small>");
                // The estimate is InSumValue times the source price, in the price currency,
                // converted by storage.DisplaySum; a null product shows as 0. For example, 100 ×
                // 0.5 gives 50.
                builder.AddContent(14, MoneyHtml.Html(storage.DisplaySum((Exchange.InSumValue * price.Price).GetValueOrDefault(), price.PriceCurrency), MoneyFormatVariants.Pay, true));
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(15, "strong");
            // The sum that fixes the exchange is highlighted; on the incoming side that happens
            // when Method is BySource.
            builder.AddAttribute(16, "class", "mx-2 px-3 py-1 exchange-info-sum " + (Exchange.Method == ExchangeCalcSumTypes.BySource ? "exchange-info-sum-target" : ""));
            builder.AddContent(17, MoneyHtml.Html(Exchange.InSum, MoneyFormatVariants.Pay, true));
            builder.CloseElement();
            builder.CloseElement();

            // Lists undeleted tasks whose type is in InTypes or is InRefund. InManual marks which
            // of them count as manual.
            if (Exchange.TransferTasks != null)
                renderPart(builder, 18, b => renderTasksTable(b,
                    t => !t.Deleted && (TransferTask.InTypes.Contains(t.Type) || t.Type == TransferTaskTypes.InRefund),
                    TransferTaskTypes.InManual, false));

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Mirrors renderIncoming, but draws nothing inside the item unless TransferTasks is set.
        /// </summary>
        void renderOutgoing(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "class", "list-group-item d-flex  lh-condensed px-0");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "flex-fill flex-column");
            if (Exchange.TransferTasks != null)
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "d-flex mb-2 align-items-center");
                renderPart(builder, 6, b => renderSideHeader(b, Exchange.OutCurrency, Exchange.OutPaySystem, Exchange.OutCurrency.AdminName, "Отправляем"));

                builder.OpenElement(7, "span");
                builder.AddAttribute(8, "class", "flex-shrink-1 text-muted");
                // The commission is added back unless the currency has a FeeCurrencyID. For
                // example, OutSumValue 50 with OutCommission 1.5 gives 51.5. Both the fee line and
                // the estimate use this figure.
                var outSum = Exchange.OutSumValue + (Exchange.OutCurrency == null || Exchange.OutCurrency.FeeCurrencyID == null ? Exchange.OutCommission : 0m);
                if (Exchange.OutCommission > 0)
                    renderPart(builder, 9, b => renderFee(b, Exchange.OutCommission, Exchange.OutCurrency, "Отправляем: ", outSum));
                if (Course?.Dest?.Info != null)
                {
                    var price = Course.Dest.Info;
                    builder.OpenElement(10, "span");
                    builder.AddAttribute(11, "class", "ml-2");
                    builder.AddMarkupContent(12, "<small>Оценка: </small>");
                    // The price is HistoryPrice, falling back to CostPrice and then to 0. For
                    // example, 51.5 × 2 gives 103 before DisplaySum.
                    builder.AddContent(13, MoneyHtml.Html(storage.DisplaySum(outSum * (price.HistoryPrice ?? price.CostPrice.GetValueOrDefault()), price.PriceCurrency), MoneyFormatVariants.Pay, true));
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(14, "strong");
                // On the outgoing side, the sum is highlighted when Method is ByDest.
                builder.AddAttribute(15, "class", "mx-2 px-3 py-1 exchange-info-sum " + (Exchange.Method == ExchangeCalcSumTypes.ByDest ? "exchange-info-sum-target" : ""));
                builder.AddContent(16, MoneyHtml.Html(Exchange.OutSum, MoneyFormatVariants.Pay, true));
                builder.CloseElement();
                builder.CloseElement();

                renderPart(builder, 17, b => renderTasksTable(b,
                    t => !t.Deleted && TransferTask.OutTypes.Contains(t.Type),
                    TransferTaskTypes.OutManual, true));
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Task table for one side. filter picks the rows; manualType decides which transfers open
        /// the create page and which tasks get a button; outgoing chooses the button kind. The
        /// column captions form the first body row, and outgoing tables also get an empty thead.
        /// </summary>
        void renderTasksTable(RenderTreeBuilder builder, Func<TransferTask, bool> filter, TransferTaskTypes manualType, bool outgoing)
        {
            builder.OpenElement(0, "table");
            builder.AddAttribute(1, "class", "table table-striped table-bordered small m-0");
            builder.AddAttribute(2, "style", "width:100%");
            if (outgoing)
                builder.AddMarkupContent(3, "<thead></thead>");
            builder.OpenElement(4, "tbody");
            builder.AddMarkupContent(5, "<tr><td>ID / Время<br>Статус</td>\n<td><span class>Отправитель</span><br><span class=\"text-info\">Получатель</span> / Тип</td>\n<td>Отправлено<br>Получено</td>\n<td>Операции платежки</td></tr>");
            // TransferTasks must be non-null here, which both callers check before calling.
            foreach (var task in Exchange.TransferTasks.Where(filter))
                renderPart(builder, 6, b => renderTaskRow(b, task, manualType, outgoing));
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// One row per task: the link, stamp and state; the shortened sender and receiver with the
        /// type; the source and destination sums; and the task's transfers, with an action button
        /// under them.
        /// </summary>
        void renderTaskRow(RenderTreeBuilder builder, TransferTask task, TransferTaskTypes manualType, bool outgoing)
        {
            builder.OpenElement(0, "tr");

            builder.OpenElement(1, "td");
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "p-0");
            builder.AddContent(4, ObjectLinkExt.HLink(task.Link, $"[{task.ID} / {task.PaySystem?.SmallName}]"));
            builder.CloseElement();
            builder.AddMarkupContent(5, "<br>");
            builder.AddContent(6, XDateTime.View(task.Stamp, null));
            builder.AddMarkupContent(7, "<br>");
            builder.OpenElement(8, "span");
            builder.AddContent(9, XTaskState.ToHtml(task.State));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(10, "td");
            builder.AddContent(11, shortRecord(task.Source));
            builder.AddMarkupContent(12, "<br>");
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "text-info");
            builder.AddContent(15, shortRecord(task.Dest));
            builder.CloseElement();
            builder.AddMarkupContent(16, "<br>");
            builder.AddContent(17, task.Type.ToString());
            builder.CloseElement();

            builder.OpenElement(18, "td");
            builder.AddAttribute(19, "class", "gross-text");
            builder.AddContent(20, MoneyHtml.Html(new Money(task.SumSource, task.CurrencyID, task.Currency), MoneyFormatVariants.Pay, true));
            builder.AddMarkupContent(21, "<br>");
            builder.AddContent(22, MoneyHtml.Html(new Money(task.SumDest, task.CurrencyID, task.Currency), MoneyFormatVariants.Pay, true));
            builder.AddMarkupContent(23, "<br>");
            builder.CloseElement();

            builder.OpenElement(24, "td");
            // Transfers is iterated without a null check, so every listed task needs a list, even
            // an empty one.
            foreach (var transfer in task.Transfers)
            {
                builder.OpenElement(25, "div");
                builder.OpenElement(26, "span");
                builder.AddContent(27, XDateTime.View(transfer.Stamp, null));
                builder.CloseElement();
                builder.OpenElement(28, "span");
                builder.AddAttribute(29, "class", "nav-link p-0");
                // Transfers under a manual task open the create page for editing; all others open
                // the TransferDialog.
                if (task.Type == manualType)
                    builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => editTransfer(transfer, task)));
                else
                    builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => openTransfer(transfer)));
                builder.AddContent(32, "[");
                builder.AddContent(33, transfer.OperationID);
                builder.AddContent(34, "]");
                builder.CloseElement();
                builder.AddMarkupContent(35, "<br>");
                builder.OpenElement(36, "span");
                builder.AddAttribute(37, "class", "gross-text");
                builder.AddContent(38, MoneyHtml.Html(new Money(transfer.SumDest, transfer.CurrencyID, transfer.Currency), MoneyFormatVariants.Pay, true));
                builder.CloseElement();
                builder.AddContent(39, XTransferState.ToHtml(transfer.State));
                builder.AddMarkupContent(40, "<br>");
                builder.OpenElement(41, "span");
                builder.AddContent(42, shortRecord(transfer.Source));
                builder.CloseElement();
                builder.AddMarkupContent(43, "<span class=\"mx-2\">&gt;</span>");
                builder.OpenElement(44, "span");
                builder.AddAttribute(45, "class", "text-info");
                builder.AddContent(46, shortRecord(transfer.Dest));
                builder.CloseElement();
                builder.CloseElement();
            }

            // Buttons appear only while the exchange is in Manual state, and only on the side's
            // manual task type. Incoming tasks get the createTransfer button. Outgoing tasks get
            // the sendTransfer button unless they are already Completed.
            var manualExchange = Exchange.State == ExchangeStates.Manual && task.Type == manualType;
            if (!outgoing && manualExchange)
            {
                builder.OpenElement(47, "div");
                builder.OpenElement(48, "button");
                builder.AddAttribute(49, "class", "btn btn-outline-secondary btn-sm");
                builder.AddAttribute(50, "style", "width:100%");
                builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => createTransfer(task)));
                builder.AddMarkupContent(52, "Добавить операцию");
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (outgoing && manualExchange && task.State != TransferTaskStates.Completed)
            {
                builder.OpenElement(53, "div");
                builder.OpenElement(54, "button");
                builder.AddAttribute(55, "class", "btn btn-outline-secondary btn-sm");
                builder.AddAttribute(56, "style", "width:100%");
                builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => sendTransfer(task)));
                builder.AddMarkupContent(58, "Отправить платеж");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Authorization section: one captioned table with a row for each undeleted Authorization
        /// task.
        /// </summary>
        void renderAuthTasks(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "class", "list-group-item d-flex  lh-condensed px-0 pt-0");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "col px-0");
            if (Exchange.TransferTasks != null)
            {
                builder.OpenElement(4, "table");
                builder.AddAttribute(5, "class", "table small m-0");
                builder.AddAttribute(6, "style", "width:100%");
                builder.AddMarkupContent(7, "<thead><tr><th colspan=\"4\" class=\"table-secondary\">Задачи авторизации</th></tr>\n<tr><th>ID/Платежка <br> Время <br> Статус</th>\n<th><span class>Отправитель</span><br><span class=\"text-info\">Получатель</span><br>Тип</th>\n<th>Отправлено<br>Получено</th>\n<th>Операции платежки</th></tr></thead>");
                builder.OpenElement(8, "tbody");
                foreach (var task in Exchange.TransferTasks.Where(isAuthTask))
                    renderPart(builder, 9, b => renderAuthTaskRow(b, task));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Like renderTaskRow, except that the state is plain text from ToText and records are
        /// shown in full. Money is built without a currency ID, every transfer opens the
        /// TransferDialog, and no buttons are drawn.
        /// </summary>
        void renderAuthTaskRow(RenderTreeBuilder builder, TransferTask task)
        {
            builder.OpenElement(0, "tr");

            builder.OpenElement(1, "td");
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "p-0");
            builder.AddContent(4, ObjectLinkExt.HLink(task.Link, $"[{task.ID} / {task.PaySystem?.SmallName}]"));
            builder.CloseElement();
            builder.AddMarkupContent(5, "<br>");
            builder.AddContent(6, XDateTime.View(task.Stamp, null));
            builder.AddMarkupContent(7, "<br>");
            builder.OpenElement(8, "span");
            builder.AddContent(9, task.State.ToText());
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(10, "td");
            builder.AddContent(11, task.Source?.Record);
            builder.AddMarkupContent(12, "<br>");
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "text-info");
            builder.AddContent(15, task.Dest?.Record);
            builder.CloseElement();
            builder.AddMarkupContent(16, "<br>");
            builder.AddContent(17, task.Type.ToString());
            builder.CloseElement();

            builder.OpenElement(18, "td");
            builder.AddAttribute(19, "class", "gross-text");
            builder.AddContent(20, MoneyHtml.Html(new Money(task.SumSource, task.Currency), MoneyFormatVariants.Pay, true));
            builder.AddMarkupContent(21, "<br>");
            builder.AddContent(22, MoneyHtml.Html(new Money(task.SumDest, task.Currency), MoneyFormatVariants.Pay, true));
            builder.AddMarkupContent(23, "<br>");
            builder.CloseElement();

            builder.OpenElement(24, "td");
            foreach (var transfer in task.Transfers)
            {
                builder.OpenElement(25, "div");
                builder.OpenElement(26, "span");
                builder.AddContent(27, XDateTime.View(transfer.Stamp, null));
                builder.CloseElement();
                builder.OpenElement(28, "span");
                builder.AddAttribute(29, "class", "nav-link p-0");
                builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => openTransfer(transfer)));
                builder.AddContent(31, "[");
                builder.AddContent(32, transfer.OperationID);
                builder.AddContent(33, "]");
                builder.CloseElement();
                builder.AddMarkupContent(34, "<br>");
                builder.OpenElement(35, "span");
                builder.AddAttribute(36, "class", "gross-text");
                builder.AddContent(37, MoneyHtml.Html(new Money(transfer.SumDest, transfer.Currency), MoneyFormatVariants.Pay, true));
                builder.CloseElement();
                builder.AddContent(38, XTransferState.ToHtml(transfer.State));
                builder.OpenElement(39, "span");
                builder.AddContent(40, transfer.Source?.Record);
                builder.CloseElement();
                builder.AddMarkupContent(41, "<br><span class=\"mx-2\">&gt;</span>");
                builder.OpenElement(42, "span");
                builder.AddAttribute(43, "class", "text-info");
                builder.AddContent(44, transfer.Dest?.Record);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Cell spanning two rows, holding a title and a rate printed as "from к to" in RateFormat.
        /// For example, 1 and 0.0000154 print as "1 к 0.0000154".
        /// </summary>
        void renderRateCell(RenderTreeBuilder builder, string title, decimal from, decimal to)
        {
            builder.OpenElement(0, "td");
            builder.AddAttribute(1, "rowspan", "2");
            builder.AddMarkupContent(2, "<h6>" + title + "</h6>");
            builder.OpenElement(3, "span");
            builder.OpenElement(4, "strong");
            builder.AddContent(5, from.ToString(RateFormat));
            builder.CloseElement();
            builder.AddContent(6, " к ");
            builder.OpenElement(7, "strong");
            builder.AddContent(8, to.ToString(RateFormat));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Right-aligned bold value followed by " %". A null string leaves only the percent sign.
        /// </summary>
        void renderPercentCell(RenderTreeBuilder builder, string value)
        {
            builder.OpenElement(0, "td");
            builder.AddAttribute(1, "class", "text-right");
            builder.OpenElement(2, "strong");
            builder.AddContent(3, value);
            builder.CloseElement();
            builder.AddContent(4, " %");
            builder.CloseElement();
        }

        /// <summary>
        /// Right-aligned plain text; a null value leaves the cell empty.
        /// </summary>
        void renderValueCell(RenderTreeBuilder builder, string value)
        {
            builder.OpenElement(0, "td");
            builder.AddAttribute(1, "class", "text-right");
            builder.AddContent(2, value);
            builder.CloseElement();
        }

        /// <summary>
        /// A null sum counts as 0 and passes through storage.DisplaySum before formatting.
        /// </summary>
        void renderSumCell(RenderTreeBuilder builder, decimal? sum)
        {
            builder.OpenElement(0, "td");
            builder.AddAttribute(1, "class", "text-right");
            builder.AddContent(2, MoneyHtml.Html(storage.DisplaySum(sum.GetValueOrDefault()), MoneyFormatVariants.Pay, true));
            builder.CloseElement();
        }

        /// <summary>
        /// Profit table with nine columns: the rate, the method, estimate % and sum, cost % and
        /// sum, a label, and the in and out exchange prices. Rows come in two pairs, each opened by
        /// a rate cell spanning both rows, so the second row of a pair starts with its method cell.
        /// Fields named Percept are printed as they are.
        /// </summary>
        void renderProfit(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "class", "list-group-item d-flex  justify-content-between lh-condensed px-0");
            builder.OpenElement(2, "table");
            builder.AddAttribute(3, "class", "table table-bordered mb-0");
            builder.AddAttribute(4, "style", "width:100%");

            builder.OpenElement(5, "thead");
            builder.AddMarkupContent(6, "<tr><th rowspan=\"2\"></th>\n<th class=\"text-center\" rowspan=\"2\">Метод расчета</th>\n<th class=\"text-center\" colspan=\"2\">Оценка</th>\n<th class=\"text-center\" colspan=\"2\">Себестоимость</th>\n<th class=\"text-center\" colspan=\"3\">Оценки по бирже</th></tr>");
            builder.OpenElement(7, "tr");
            builder.AddMarkupContent(8, "<th class=\"text-right\">%</th>\n<th class=\"text-right\">Сумма</th>\n<th class=\"text-right\">%</th>\n<th class=\"text-right\">Сумма</th>\n<th class=\"text-right\"></th>");
            builder.OpenElement(9, "th");
            builder.AddAttribute(10, "class", "text-center");
            builder.AddContent(11, Exchange.InCurrency.Name);
            builder.CloseElement();
            builder.OpenElement(12, "th");
            builder.AddAttribute(13, "class", "text-center");
            builder.AddContent(14, Exchange.OutCurrency.Name);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(15, "tbody");

            builder.OpenElement(16, "tr");
            renderPart(builder, 17, b => renderRateCell(b, "Курс текущий", profitCalc.NewSumFrom, profitCalc.NewSumTo));
            builder.AddMarkupContent(18, "<td title=\"Текущий курс обменника\">Текущий курс</td>");
            // NewProfitCalc and NewProfit are fractions, turned into percents here; for example,
            // 0.0123 shows as "1.23 %". The current-rate row has no sums.
            renderPart(builder, 19, b => renderPercentCell(b, (profitCalc.NewProfitCalc * 100).ToString(PercentFormat)));
            builder.AddMarkupContent(20, "<td class=\"text-right\"></td>");
            renderPart(builder, 21, b => renderPercentCell(b, (profitCalc.NewProfit * 100).ToString(PercentFormat)));
            builder.AddMarkupContent(22, "<td class=\"text-right\"></td>\n<td>При создании</td>");
            renderPart(builder, 23, b => renderValueCell(b, profitCalc.SpotInPrice?.ToString(PriceFormat)));
            renderPart(builder, 24, b => renderValueCell(b, profitCalc.SpotOutPrice?.ToString(PriceFormat)));
            builder.CloseElement();

            builder.OpenElement(25, "tr");
            builder.AddMarkupContent(26, "<td title=\"Используется курс обмена и текущие оценка и себестоимость\">Курс обмена</td>");
            renderPart(builder, 27, b => renderPercentCell(b, profitCalc.ProfitPricePercept?.ToString(PercentFormat)));
            renderPart(builder, 28, b => renderSumCell(b, profitCalc.ProfitPriceSum));
            renderPart(builder, 29, b => renderPercentCell(b, profitCalc.ProfitPercept?.ToString(PercentFormat)));
            renderPart(builder, 30, b => renderSumCell(b, profitCalc.ProfitSum));
            builder.AddMarkupContent(31, "<td>После оплаты</td>");
            renderPart(builder, 32, b => renderValueCell(b, profitCalc.SpotInPricePay?.ToString(PriceFormat)));
            renderPart(builder, 33, b => renderValueCell(b, profitCalc.SpotOutPricePay?.ToString(PriceFormat)));
            builder.CloseElement();

            builder.OpenElement(34, "tr");
            renderPart(builder, 35, b => renderRateCell(b, "Курс обмена", profitCalc.ExchangeSource, profitCalc.ExchangeDest));
            builder.AddMarkupContent(36, "<td title=\"Курс и цены зафиксированные на момент создания обмена\">При создании обмена</td>");
            // GetValueOrDefault makes an absent creation percent print as "0 %". By contrast, the
            // cells formatted with ?.ToString print nothing when their value is absent.
            renderPart(builder, 37, b => renderPercentCell(b, profitCalc.CreatePercept.GetValueOrDefault().ToString(PercentFormat)));
            renderPart(builder, 38, b => renderSumCell(b, profitCalc.CreateProfit));
            renderPart(builder, 39, b => renderPercentCell(b, profitCalc.CreateCostPercept.GetValueOrDefault().ToString(PercentFormat)));
            renderPart(builder, 40, b => renderSumCell(b, profitCalc.CreateCostProfit));
            builder.AddMarkupContent(41, "<td>% изменения</td>");
            renderPart(builder, 42, b => renderValueCell(b, profitCalc.SpotInDeltaPercept?.ToString(PercentFormat)));
            renderPart(builder, 43, b => renderValueCell(b, profitCalc.SpotOutDeltaPercept?.ToString(PercentFormat)));
            builder.CloseElement();

            builder.OpenElement(44, "tr");
            // The rate cell from the row above fills the first column, and the empty colspan 2
            // keeps the cost pair under its headers.
            builder.AddMarkupContent(45, "<td title=\"Прибыльность зафиксированная в расчете прибыли\">Фактическая прибыль</td>\n<td colspan=\"2\"></td>");
            renderPart(builder, 46, b => renderPercentCell(b, profitCalc.CostPercept.GetValueOrDefault().ToString(PercentFormat)));
            renderPart(builder, 47, b => renderSumCell(b, profitCalc.CostProfit));
            builder.AddMarkupContent(48, "<td>% изм.курса</td>");
            // The spot delta spans both price columns.
            builder.OpenElement(49, "td");
            builder.AddAttribute(50, "colspan", "2");
            builder.AddAttribute(51, "class", "text-center");
            builder.AddContent(52, profitCalc.SpotExchangeDeltaPercept?.ToString(PercentFormat));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        #endregion
    }
}
