/*
 * Lets an operator enter or edit one transfer for a transfer task taken from local storage, then
 * save it after a PIN prompt. OnInitialized reads the task and transfer from
 * LocalStorage.ManualTransfer. If the transfer is unsaved (ID 0), it is replaced by a new one
 * prefilled from the task. The form inputs bind straight to that transfer's fields and to a
 * separate page-level commission value. Saving runs update, which checks the sums and opens the
 * transferUpdate PIN dialog, and then updateContinue, which the dialog calls with the PIN. For
 * multi-payment tasks without a saved transfer, cancel opens a second PIN dialog whose
 * cancelContinue returns the task to pending and stops its exchange.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using manager.client.Shared;
using manager.client.Templates;
using shared;
using templates;

namespace manager.client.Pages
{
    [Route("/transfercreate")]
    public class TransferManualPage : ComponentBase, IDisposable
    {
        /// <summary>
        /// Raw markup placed after every field. Its inline onclick calls a script function
        /// clipboardcopy with the clicked element, which must exist on the page. This runs outside
        /// Blazor's event handling, so the component is never told about a copy.
        /// </summary>
        private const string CopyButton = "<div class=\"input-group-append small-btn\" onclick=\"clipboardcopy(this);\"><span class=\"input-group-text\"><span class=\"oi oi-clipboard\" aria-hidden=\"true\" title=\"Скопировать\"></span></span></div>";

        /// <summary>
        /// The transfer being edited. Every editable input binds directly to its fields, so edits
        /// change this object at once, and updateContinue sends it as it stands.
        /// </summary>
        private Transfer transfer;
        /// <summary>
        /// The task the transfer belongs to. It supplies the accounts shown, the expected sums and
        /// the task type, plus the task and exchange IDs used by cancelContinue.
        /// </summary>
        private TransferTask task;
        /// <summary>
        /// Commission typed by the operator. It is never assigned to the transfer; it only matters
        /// in updateContinue, where it fills an empty SumSource.
        /// </summary>
        private decimal comission;

        /// <summary>
        /// Last save outcome, or the local validation error set by update, shown by
        /// ErrorResultMessage under the buttons. It is null until the first attempt.
        /// </summary>
        private Result<Transfer> updateResp;
        /// <summary>
        /// True while a save is in flight. It disables the save button and makes a second
        /// updateContinue call return code 503 at once.
        /// </summary>
        private bool updating;

        [Inject]
        private NavigationManager UriHelper { get; set; }
        [Inject]
        private IJSRuntime jsRuntime { get; set; }
        /// <summary>
        /// Holds the task and transfer handed to this page, and provides GoBack navigation.
        /// </summary>
        [Inject]
        private LocalStorage storage { get; set; }
        [Inject]
        private IManagerRepository repository { get; set; }

        /// <summary>
        /// Assigned by the reference captures in BuildRenderTree, so it is null until the first
        /// render. update and cancel open these dialogs, and both are reached only from buttons
        /// that exist after rendering.
        /// </summary>
        private DialogPIN transferUpdatePIN { get; set; }
        private DialogPIN cancelPIN { get; set; }

        /// <summary>
        /// Builds the page template around renderContent, then the two PIN dialogs. Sequence
        /// numbers are fixed constants and must stay unique within the component. The template uses
        /// 0 to 2, renderContent uses 3 to 197, and 198 is the separator, which is why the dialogs
        /// start at 199. Each dialog's OnSubmit receives the entered PIN and gets back the Result
        /// of the matching continue method.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTemplate>(0);
            builder.AddComponentParameter(1, "TitleText", "Ввод операции");
            builder.AddAttribute(2, "Content", (RenderFragment)renderContent);
            builder.CloseComponent();
            builder.AddMarkupContent(198, "\n\n");

            builder.OpenComponent<DialogPIN>(199);
            builder.AddComponentParameter(200, "ID", "transferUpdate");
            builder.AddComponentParameter(201, "OnSubmit", new Func<string, Task<Result>>(updateContinue));
            builder.AddAttribute(202, "HeadLine", (RenderFragment)(head =>
            {
                head.AddMarkupContent(203, "\n        Введите PIN для сохранения изменений\n    ");
            }));
            // These lambdas read task and transfer when the dialog renders, so the dialog shows
            // the operation ID and received sum as currently edited.
            builder.AddAttribute(204, "Content", (RenderFragment)(content =>
            {
                content.OpenElement(205, "p");
                content.AddAttribute(206, "class", "dlg-main");
                content.AddMarkupContent(207, "Для задачи: ");
                // Without a task handed over (the page opened directly) the dialog renders empty.
                content.AddContent(208, task?.ID);
                content.CloseElement();
                content.AddMarkupContent(209, "\n        ");
                content.OpenElement(210, "p");
                content.AddAttribute(211, "class", "dlg-desc");
                content.AddMarkupContent(212, "Операция: ");
                content.AddContent(213, transfer?.OperationID);
                content.CloseElement();
                content.AddMarkupContent(214, "\n        ");
                content.OpenElement(215, "p");
                content.AddAttribute(216, "class", "dlg-desc");
                content.AddMarkupContent(217, "Сумма: ");
                content.AddContent(218, transfer?.SumDest);
                content.CloseElement();
            }));
            builder.AddComponentReferenceCapture(219, value => transferUpdatePIN = (DialogPIN)value);
            builder.CloseComponent();
            builder.AddMarkupContent(220, "\n\n");

            builder.OpenComponent<DialogPIN>(221);
            builder.AddComponentParameter(222, "ID", "transferCancel");
            builder.AddComponentParameter(223, "OnSubmit", new Func<string, Task<Result>>(cancelContinue));
            builder.AddAttribute(224, "HeadLine", (RenderFragment)(head =>
            {
                head.AddMarkupContent(225, "\n        Введите PIN для возврата в ожидание платежей\n    ");
            }));
            builder.AddAttribute(226, "Content", (RenderFragment)(content =>
            {
                content.OpenElement(227, "p");
                content.AddAttribute(228, "class", "dlg-main");
                content.AddMarkupContent(229, "Для задачи: ");
                content.AddContent(230, task?.ID);
                content.CloseElement();
            }));
            builder.AddComponentReferenceCapture(231, value => cancelPIN = (DialogPIN)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders the form only when both task and transfer exist, then always renders the buttons
        /// and the error message. The onchange binders update the model when an input commits a
        /// change, not on each keystroke.
        /// </summary>
        private void renderContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "row");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "col-sm-12 d-flex flex-column");
            if (task != null && transfer != null)
            {
                builder.AddMarkupContent(7, "<label class=\"control-label\" for=\"trSourceRecord\">Счет плательщик</label>\n                    ");
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "input-group mb-1");
                builder.OpenElement(10, "input");
                builder.AddAttribute(11, "id", "trSourceRecord");
                builder.AddAttribute(12, "type", "text");
                builder.AddAttribute(13, "class", "form-control");
                builder.AddAttribute(14, "placeholder", "Счет плательщик");
                builder.AddAttribute(15, "aria-label", "Счет плательщик");
                builder.AddAttribute(16, "disabled");
                // Shows the task's account, not the transfer's. updateContinue clears
                // transfer.Source and transfer.Dest, but the form still shows the accounts after a
                // failed save because it reads them from task.
                builder.AddAttribute(17, "value", BindConverter.FormatValue(task.Source?.Record));
                builder.AddAttribute(18, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => task.Source.Record = value, task.Source?.Record));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(19, "\n                        ");
                builder.AddMarkupContent(20, CopyButton);
                builder.CloseElement();
                // Extra account details appear only when the list is non-empty. renderExtInfo
                // starts at 21 and uses 21 to 35 for each entry, filling the gap before the next
                // fixed number, 36. Adding elements there means shifting every later number.
                if (task.Source?.ExtInfo?.Count > 0)
                    renderExtInfo(builder, 21, "trSourceRecordExt", task.Source.ExtInfo);

                builder.AddMarkupContent(36, "<label class=\"control-label\" for=\"trDestRecord\">Счет получатель</label>\n                    ");
                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "class", "input-group my-1");
                builder.OpenElement(39, "input");
                builder.AddAttribute(40, "id", "trDestRecord");
                builder.AddAttribute(41, "type", "text");
                builder.AddAttribute(42, "class", "form-control");
                builder.AddAttribute(43, "placeholder", "Счет получатель");
                builder.AddAttribute(44, "aria-label", "Счет получатель");
                builder.AddAttribute(45, "disabled");
                builder.AddAttribute(46, "value", BindConverter.FormatValue(task.Dest?.Record));
                builder.AddAttribute(47, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => task.Dest.Record = value, task.Dest?.Record));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(48, "\n                        ");
                builder.AddMarkupContent(49, CopyButton);
                builder.CloseElement();
                // Same pattern for the recipient: numbers 50 to 64 fit before 65.
                if (task.Dest?.ExtInfo?.Count > 0)
                    renderExtInfo(builder, 50, "trDestRecordExt", task.Dest.ExtInfo);

                builder.AddMarkupContent(65, "<label class=\"control-label\" for=\"trStamp\">Время операции</label>\n                    ");
                builder.OpenElement(66, "div");
                builder.AddAttribute(67, "class", "input-group mb-1");
                builder.OpenElement(68, "input");
                builder.AddAttribute(69, "id", "trStamp");
                builder.AddAttribute(70, "type", "datetime-local");
                builder.AddAttribute(71, "class", "form-control");
                builder.AddAttribute(72, "placeholder", "дд.мм.гггг чч:мм");
                builder.AddAttribute(73, "aria-label", "Время операции");
                // The input shows "2024-03-05T14:30"; the framework hands a change over with
                // seconds, "2024-03-05T14:30:00". The invariant culture keeps the separators
                // fixed whatever the client's locale is.
                builder.AddAttribute(74, "value", BindConverter.FormatValue(transfer.Stamp, "yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture));
                builder.AddAttribute(75, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime value) => transfer.Stamp = value, transfer.Stamp, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(76, "\n                        ");
                builder.AddMarkupContent(77, CopyButton);
                builder.CloseElement();
                builder.AddMarkupContent(78, "\n                    ");

                builder.AddMarkupContent(79, "<label class=\"control-label\" for=\"trOperId\">ID операции</label>\n                    ");
                builder.OpenElement(80, "div");
                builder.AddAttribute(81, "class", "input-group mb-1");
                builder.OpenElement(82, "input");
                builder.AddAttribute(83, "id", "trOperId");
                builder.AddAttribute(84, "type", "text");
                // A new transfer built in OnInitialized leaves OperationID unset, so this input
                // starts empty.
                builder.AddAttribute(85, "class", "form-control text-right border border-warning");
                builder.AddAttribute(86, "placeholder", "Укажите ID");
                builder.AddAttribute(87, "aria-label", "ID операции");
                builder.AddAttribute(88, "value", BindConverter.FormatValue(transfer.OperationID));
                builder.AddAttribute(89, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => transfer.OperationID = value, transfer.OperationID));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(90, "\n                        ");
                builder.AddMarkupContent(91, CopyButton);
                builder.CloseElement();
                builder.AddMarkupContent(92, "\n                    ");

                builder.AddMarkupContent(93, "<label class=\"control-label\" for=\"trSumSource\">Сумма отправки</label>\n                    ");
                builder.OpenElement(94, "div");
                builder.AddAttribute(95, "class", "input-group mb-1");
                builder.OpenElement(96, "div");
                builder.AddAttribute(97, "class", "input-group-prepend");
                builder.OpenElement(98, "span");
                builder.AddAttribute(99, "class", "input-group-text sum");
                // The prepend box shows the sent sum the task expects, beside the transfer's
                // actual value.
                builder.AddContent(100, task.SumSource);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(101, "\n                        ");
                builder.OpenElement(102, "input");
                builder.AddAttribute(103, "id", "trSumSource");
                builder.AddAttribute(104, "type", "number");
                builder.AddAttribute(105, "class", "form-control text-right border border-primary");
                builder.AddAttribute(106, "placeholder", "Сумма отправки");
                builder.AddAttribute(107, "aria-label", "Сумма отправки");
                // Formatting and parsing with the invariant culture keeps a dot as the decimal
                // separator, which is what a number input reports. For example, 1015.50
                // round-trips even when the client locale uses a comma.
                builder.AddAttribute(108, "value", BindConverter.FormatValue(transfer.SumSource, CultureInfo.InvariantCulture));
                builder.AddAttribute(109, "onchange", EventCallback.Factory.CreateBinder(this, (decimal value) => transfer.SumSource = value, transfer.SumSource, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(110, "\n                        ");
                builder.AddMarkupContent(111, CopyButton);
                builder.CloseElement();
                builder.AddMarkupContent(112, "\n                    ");

                builder.AddMarkupContent(113, "<label class=\"control-label\" for=\"trComission\">Комиссия</label>\n                    ");
                builder.OpenElement(114, "div");
                builder.AddAttribute(115, "class", "input-group mb-1");
                builder.OpenElement(116, "input");
                builder.AddAttribute(117, "id", "trComission");
                builder.AddAttribute(118, "type", "number");
                builder.AddAttribute(119, "class", "form-control text-right border border-info");
                builder.AddAttribute(120, "placeholder", "Сумма комиссии");
                builder.AddAttribute(121, "aria-label", "Сумма комиссии");
                // Bound to the page field, not to the transfer, so a commission typed here is lost
                // if the page is left without saving.
                builder.AddAttribute(122, "value", BindConverter.FormatValue(comission, CultureInfo.InvariantCulture));
                builder.AddAttribute(123, "onchange", EventCallback.Factory.CreateBinder(this, (decimal value) => comission = value, comission, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(124, "\n                        ");
                builder.AddMarkupContent(125, CopyButton);
                builder.CloseElement();
                builder.AddMarkupContent(126, "\n                    ");

                builder.AddMarkupContent(127, "<label class=\"control-label\" for=\"trSumDest\">Сумма получения</label>\n                    ");
                builder.OpenElement(128, "div");
                builder.AddAttribute(129, "class", "input-group mb-1");
                builder.OpenElement(130, "div");
                builder.AddAttribute(131, "class", "input-group-prepend");
                builder.OpenElement(132, "span");
                builder.AddAttribute(133, "class", "input-group-text sum");
                // For Nominal and Single tasks the input below starts equal to this value, because
                // OnInitialized copies it. For Multi tasks it starts at 0.
                builder.AddContent(134, task.SumDest);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(135, "\n                        ");
                builder.OpenElement(136, "input");
                builder.AddAttribute(137, "id", "trSumDest");
                builder.AddAttribute(138, "type", "number");
                builder.AddAttribute(139, "class", "form-control text-right border border-success");
                builder.AddAttribute(140, "placeholder", "Сумма получения");
                builder.AddAttribute(141, "aria-label", "Сумма получения");
                builder.AddAttribute(142, "value", BindConverter.FormatValue(transfer.SumDest, CultureInfo.InvariantCulture));
                builder.AddAttribute(143, "onchange", EventCallback.Factory.CreateBinder(this, (decimal value) => transfer.SumDest = value, transfer.SumDest, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(144, "\n                        ");
                builder.AddMarkupContent(145, CopyButton);
                builder.CloseElement();
                builder.AddMarkupContent(146, "\n                    ");

                builder.AddMarkupContent(147, "<label class=\"control-label\" for=\"trState\">Статус операции</label>\n                    ");
                builder.OpenElement(148, "div");
                builder.AddAttribute(149, "class", "input-group mb-2");
                builder.OpenElement(150, "select");
                builder.AddAttribute(151, "id", "trState");
                builder.AddAttribute(152, "class", "form-control");
                builder.AddAttribute(153, "value", BindConverter.FormatValue(transfer.State));
                builder.AddAttribute(154, "onchange", EventCallback.Factory.CreateBinder<TransferStates>(this, value => transfer.State = value, transfer.State));
                builder.SetUpdatesAttributeName("value");
                // Each option is given a block of four sequence numbers and uses three of them.
                // The calls therefore start at 155, 159, 163, 167, 171 and 175, and the last one
                // ends at 177, just before 178 used by the button row.
                renderStateOption(builder, 155, TransferStates.Draft, "Черновик");
                builder.AddMarkupContent(158, "\n                            ");
                renderStateOption(builder, 159, TransferStates.Processed, "Выполнен");
                builder.AddMarkupContent(162, "\n                            ");
                renderStateOption(builder, 163, TransferStates.Canceled, "Отменен");
                builder.AddMarkupContent(166, "\n                            ");
                renderStateOption(builder, 167, TransferStates.Processing, "Выполняется");
                builder.AddMarkupContent(170, "\n                            ");
                renderStateOption(builder, 171, TransferStates.ManualCanceled, "Ручная отмена");
                builder.AddMarkupContent(174, "\n                            ");
                renderStateOption(builder, 175, TransferStates.Error, "Ошибка");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(178, "div");
            builder.AddAttribute(179, "class", "text-right");
            // Shown only for multi-payment tasks whose transfer is not saved yet (ID 0). It opens
            // the cancel PIN dialog rather than acting at once.
            if (task != null && task.Type == TransferTaskTypes.Multi && transfer.ID == 0)
            {
                builder.OpenElement(180, "button");
                builder.AddAttribute(181, "class", "btn btn-danger");
                builder.AddAttribute(182, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, cancel));
                builder.AddMarkupContent(183, "Нет операции");
                builder.CloseElement();
            }
            builder.OpenElement(184, "button");
            builder.AddAttribute(185, "class", "btn btn-outline-secondary");
            builder.AddAttribute(186, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, back));
            builder.AddMarkupContent(187, "Отмена");
            builder.CloseElement();
            builder.AddMarkupContent(188, "\n                    ");
            builder.OpenElement(189, "button");
            builder.AddAttribute(190, "class", "btn btn-primary");
            // Disabled during a save so a second click cannot start another request.
            // updateContinue also checks the flag, because the dialog calls it directly.
            builder.AddAttribute(191, "disabled", updating);
            builder.AddAttribute(192, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, update));
            builder.AddMarkupContent(193, "Сохранить");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(194, "\n                ");
            builder.OpenComponent<ErrorResultMessage>(195);
            // Null before the first save attempt; afterwards it holds the last repository result
            // or the local sum check error.
            builder.AddComponentParameter(196, "Response", updateResp);
            builder.AddComponentParameter(197, "Css", "my-3");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders one read-only labelled field per entry. The same fifteen sequence numbers are
        /// reused for each entry of the loop. Element IDs get a 1-based index, such as
        /// trSourceRecordExt1 and trSourceRecordExt2, so each label's for matches its input.
        /// </summary>
        private void renderExtInfo(RenderTreeBuilder builder, int seq, string idPrefix, IEnumerable<AccountExtInfo> extInfo)
        {
            int index = 0;
            foreach (AccountExtInfo info in extInfo)
            {
                index++;
                builder.OpenElement(seq, "label");
                builder.AddAttribute(seq + 1, "class", "control-label");
                builder.AddAttribute(seq + 2, "for", idPrefix + index.ToString());
                builder.AddContent(seq + 3, info.Title);
                builder.CloseElement();
                builder.AddMarkupContent(seq + 4, "\n                            ");
                builder.OpenElement(seq + 5, "div");
                builder.AddAttribute(seq + 6, "class", "input-group mb-1");
                builder.OpenElement(seq + 7, "input");
                builder.AddAttribute(seq + 8, "id", idPrefix + index.ToString());
                builder.AddAttribute(seq + 9, "type", "text");
                builder.AddAttribute(seq + 10, "class", "form-control");
                // The value is set without a binder, so these fields have no change handler and
                // never write back to the task.
                builder.AddAttribute(seq + 11, "value", info.Content);
                builder.AddAttribute(seq + 12, "disabled");
                builder.CloseElement();
                builder.AddMarkupContent(seq + 13, "\n                                ");
                builder.AddMarkupContent(seq + 14, CopyButton);
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Emits one option for the status select, using seq to seq+2. Callers space their calls
        /// four apart.
        /// </summary>
        private static void renderStateOption(RenderTreeBuilder builder, int seq, TransferStates state, string text)
        {
            builder.OpenElement(seq, "option");
            builder.AddAttribute(seq + 1, "value", state);
            builder.AddMarkupContent(seq + 2, text);
            builder.CloseElement();
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Runs once before the first render and expects storage.ManualTransfer to be set, with its
        /// Task attached. The task is kept in its own field, and the Task reference is cleared on
        /// that stored object itself, so the transfer later sent has no nested task.
        /// </summary>
        protected override void OnInitialized()
        {
            try
            {
                updating = false;
                // If ManualTransfer or its Task is missing, the exception is caught below and only
                // written to the console. task then stays null, and renderContent draws just the
                // buttons and message.
                task = storage.ManualTransfer.Task;
                transfer = storage.ManualTransfer;
                transfer.Task = null;
                // An ID of 0 marks an unsaved transfer. It is replaced by a new one that copies
                // the task's currency, pay system, accounts and ID, is stamped with Time.Now and
                // is preset to Processed.
                if (transfer.ID == 0)
                {
                    transfer = new()
                    {
                        CurrencyID = task.CurrencyID,
                        Currency = task.Currency,
                        PaySystemID = task.PaySystemID,
                        PaySystem = task.PaySystem,
                        DestID = task.DestID,
                        SourceID = task.SourceID,
                        Stamp = Time.Now,
                        TaskID = task.ID,
                        State = TransferStates.Processed,
                    };
                    // Nominal and Single tasks prefill the received sum from the task. Multi
                    // leaves it at zero for the operator to enter. Any other type navigates back,
                    // though the new transfer is still kept in the field.
                    switch (task.Type)
                    {
                        case TransferTaskTypes.Nominal:
                        case TransferTaskTypes.Single:
                            transfer.SumDest = task.SumDest;
                            break;

                        case TransferTaskTypes.Multi:
                            break;

                        default:
                            back();
                            break;
                    }
                }
            }
            catch (Exception err)
            {
                Console.WriteLine("OnInit " + XException.MessageTrace(err));
            }
        }

        /// <summary>
        /// Leaves the page through the storage's own GoBack rather than the injected
        /// NavigationManager.
        /// </summary>
        private void back()
        {
            storage.GoBack();
        }

        /// <summary>
        /// Only opens the PIN dialog; the state changes happen in cancelContinue once a PIN is
        /// submitted.
        /// </summary>
        private async Task cancel()
        {
            await cancelPIN.Open();
        }
        /// <summary>
        /// First returns the task to Pending, and sets its exchange to Stopped only if that
        /// succeeds. If the exchange call fails, the task change stays in place, and the Result
        /// carries the exchange code (cast to short) and its description. Any exception, including
        /// one from ExchangeID.Value when the task has no exchange, becomes a Result built from the
        /// exception.
        /// </summary>
        private async Task<Result> cancelContinue(string pin)
        {
            try
            {
                var response = await repository.TaskChangeState(task.ID, TransferTaskStates.Pending, pin);
                if (response.Success)
                {
                    var exchangeResp = await repository.ExchangeChangeState(task.ExchangeID.Value, ExchangeStates.Stopped, pin);
                    if (exchangeResp.Code == ExchangeCreateCodes.None)
                    {
                        // On success it navigates through the repository to the active list, not
                        // through GoBack.
                        repository.Go("/active");
                        return Result.Ok;
                    }
                    else
                        return new Result((short)exchangeResp.Code, exchangeResp.Description);
                }
                else
                    return response;
            }
            catch (Exception err)
            {
                // Rerenders before handing the error Result back to the dialog.
                await InvokeAsync(StateHasChanged);
                return new Result(err);
            }
        }

        /// <summary>
        /// Checks the sums before asking for a PIN. A positive SumSource below SumDest is refused
        /// with code -2000; for example, sent 900 against received 1000. A SumSource of 0 skips the
        /// check, and updateContinue may then derive it from the commission.
        /// </summary>
        private async Task update()
        {
            if (transfer.SumSource > 0 && (transfer.SumSource < transfer.SumDest))
            {
                updateResp = new Result<Transfer>() { Code = -2000, Description = "Сумма отправки не может быть меньше суммы получения" };
                StateHasChanged();
                return;
            }
            await transferUpdatePIN.Open();
        }

        /// <summary>
        /// Saves the transfer with the PIN supplied by the dialog and returns the repository's
        /// Result, or one built from a thrown exception.
        /// </summary>
        private async Task<Result> updateContinue(string pin)
        {
            // A second call while a save is running returns 503 and leaves the transfer untouched.
            if (updating)
                return new Result(503, null);
            updating = true;
            // Rerenders now so the save button shows as disabled while the request is awaited.
            await InvokeAsync(StateHasChanged);
            // When no sent sum was entered, it is derived from the others: received 1000 plus
            // commission 15 gives SumSource 1015. With a commission of 0, SumSource stays 0.
            if (transfer.SumSource == 0 && comission > 0)
                transfer.SumSource = transfer.SumDest + comission;
            // Related objects are cleared so the request carries only CurrencyID, PaySystemID,
            // SourceID and DestID. This changes the edited transfer itself, and the derived
            // SumSource also remains on it after a failed save.
            transfer.Currency = null;
            transfer.PaySystem = null;
            transfer.Source = null;
            transfer.Dest = null;
            try
            {
                updateResp = await repository.TransferManualCreateUpdate(transfer, pin);
            }
            catch (Exception err)
            {
                updateResp = new Result<Transfer>(err);
            }
            // The flag is reset before the outcome is checked, so the button becomes available
            // again after a failed or thrown save.
            updating = false;
            // On success the page leaves through GoBack; the result is still returned to the PIN
            // dialog.
            if (updateResp.Success)
                back();
            await InvokeAsync(StateHasChanged);
            return updateResp;
        }
    }
}
