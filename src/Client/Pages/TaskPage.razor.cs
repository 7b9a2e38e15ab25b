/*
 * Shows one transfer task, picked by the route id, and lets the user change its payer and
 * recipient accounts, unlink transfers, block or unblock its sum, charge the commission to the
 * client and copy it. The render tree is built by hand: a PageTemplate holds a TaskInfo panel, a
 * state editor and action buttons, followed by two account-edit popups, three PIN dialogs and a
 * managed-account dialog. An account change runs in stages: a click handler fills dest or source
 * and shows a popup, the popup's save stores the edited account and opens a PIN dialog, and the
 * PIN submit sends it to IManagerRepository. The shared task field is reloaded by a periodic
 * refresh and replaced by each successful repository answer.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using manager.client.Shared;
using manager.client.Templates;
using templates;
using DevExpress.Blazor;

namespace manager.client.Pages
{
    [Route("/task/{id}")]
    public class TaskPage : ComponentBase, IDisposable
    {
        [Inject]
        private NavigationManager? UriHelper { get; set; }
        [Inject]
        private IManagerRepository? repository { get; set; }
        /// <summary>
        /// Route segment kept as a string; handlers turn it into the task number with int.Parse
        /// each time they call the repository, and refresh and the two PIN submits do that inside
        /// try blocks, so a non-numeric id there ends up logged or returned as a failed Result.
        /// </summary>
        [Parameter]
        public string? id { get; set; }
        private TaskInfo? taskInfo { get; set; }
        /// <summary>
        /// Null until the first successful refresh; rendering hands it to TaskInfo, TaskStateEdit
        /// and TaskChangeManagedAccount, and refresh, the PIN submits, unlinking and the commission
        /// call replace it with the server's copy.
        /// </summary>
        private shared.TransferTask? task;
        private PageRefresh? refresher;
        /// <summary>
        /// These three are set by reference capture during rendering, so they are null before the
        /// first render; the handlers that open them dereference them with !.
        /// </summary>
        private DialogPIN? dlgChangeDestPin { get; set; }
        private DialogPIN? dlgChangeSourcePin { get; set; }
        private DialogPIN? dlgUnlinkTransferPin { get; set; }
        /// <summary>
        /// Opened instead of the account popups when the task type is in InTypes (recipient) or
        /// OutTypes (payer).
        /// </summary>
        private TaskChangeManagedAccount? managedAccountChange;
        /// <summary>
        /// Set to task.Dest when the recipient popup opens, then to the account AccountEdit
        /// returns; the PIN dialog shows it and ChangeDestPinSubmit sends it.
        /// </summary>
        private shared.PaySysAccount? dest { get; set; } = null;
        private bool changeDestVisible = false;
        /// <summary>
        /// Same role as dest, for the payer side: filled by ClickChangeSource and SaveChangeSource,
        /// sent by ChangeSourcePinSubmit.
        /// </summary>
        private shared.PaySysAccount? source { get; set; } = null;
        private bool changeSourceVisible = false;
        /// <summary>
        /// Transfer chosen for unlinking; the unlink PIN dialog describes it and unlinkTransfer
        /// sends its ID.
        /// </summary>
        private shared.Transfer? unlinkingTransfer { get; set; } = null;
        private Result<shared.TransferTask>? unlinkResponse { get; set; }
        /// <summary>
        /// Three states passed to TaskInfo as Blocked: true, false, or null when setBlockedSum gets
        /// any other code.
        /// </summary>
        private bool? blockedSum { get; set; }
        /// <summary>
        /// Last TaskCopy answer; ErrorResultMessage renders it, and copyTask re-renders only when
        /// it failed.
        /// </summary>
        private Result<shared.TransferTask>? answer { get; set; }

        /// <summary>
        /// Sequence numbers are literals that are unique across this method and the nested
        /// fragments so Blazor's diff can match frames between renders; keep each one fixed and
        /// give new frames unused numbers.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTemplate>(0);
            builder.AddComponentParameter(1, "Title", new RenderFragment(RenderTitle));
            builder.AddComponentParameter(8, "Content", new RenderFragment(RenderContent));
            builder.CloseComponent();
            builder.AddMarkupContent(49, "\n\n");

            builder.OpenComponent<DxPopup>(50);
            builder.AddComponentParameter(51, "HeaderText", "Замена получателя платежа");
            builder.AddComponentParameter(52, "CssClass", "big-popup");
            builder.AddComponentParameter(53, "Visible", changeDestVisible);
            // When the popup reports a visibility change, SetChangeDestVisible stores it, so the
            // next render passes the same value back and a popup closed by the user stays closed.
            builder.AddComponentParameter(54, "VisibleChanged", EventCallback.Factory.Create<bool>(this, new Action<bool>(SetChangeDestVisible)));
            builder.AddComponentParameter(55, "BodyContentTemplate", new RenderFragment<IPopupElementInfo>(RenderChangeDestBody));
            builder.CloseComponent();
            builder.AddMarkupContent(60, "\n\n");

            builder.OpenComponent<DxPopup>(61);
            builder.AddComponentParameter(62, "HeaderText", "Замена отправителя платежа");
            builder.AddComponentParameter(63, "CssClass", "big-popup");
            builder.AddComponentParameter(64, "Visible", changeSourceVisible);
            builder.AddComponentParameter(65, "VisibleChanged", EventCallback.Factory.Create<bool>(this, new Action<bool>(SetChangeSourceVisible)));
            builder.AddComponentParameter(66, "BodyContentTemplate", new RenderFragment<IPopupElementInfo>(RenderChangeSourceBody));
            builder.CloseComponent();
            builder.AddMarkupContent(71, "\n\n");

            builder.OpenComponent<DialogPIN>(72);
            builder.AddComponentParameter(73, "ID", "ChangeDestPIN");
            // The dialog receives the repository answer (or an error Result) from the submit
            // handler.
            builder.AddComponentParameter(74, "OnSubmit", new Func<string, Task<Result>>(ChangeDestPinSubmit));
            builder.AddComponentParameter(75, "HeadLine", new RenderFragment(headline => headline.AddMarkupContent(76, "\n        Введите PIN для смены получателя\n    ")));
            builder.AddComponentParameter(77, "Content", new RenderFragment(RenderChangeDestPinContent));
            builder.AddComponentReferenceCapture(84, value => dlgChangeDestPin = (DialogPIN)value);
            builder.CloseComponent();
            builder.AddMarkupContent(85, "\n\n");

            builder.OpenComponent<DialogPIN>(86);
            builder.AddComponentParameter(87, "ID", "ChangeSourcePIN");
            builder.AddComponentParameter(88, "OnSubmit", new Func<string, Task<Result>>(ChangeSourcePinSubmit));
            builder.AddComponentParameter(89, "HeadLine", new RenderFragment(headline => headline.AddMarkupContent(90, "\n        Введите PIN для смены отправителя\n    ")));
            builder.AddComponentParameter(91, "Content", new RenderFragment(RenderChangeSourcePinContent));
            builder.AddComponentReferenceCapture(98, value => dlgChangeSourcePin = (DialogPIN)value);
            builder.CloseComponent();
            builder.AddMarkupContent(99, "\n\n");

            builder.OpenComponent<DialogPIN>(100);
            builder.AddComponentParameter(101, "ID", "UnlinkTransferPIN");
            builder.AddComponentParameter(102, "OnSubmit", new Func<string, Task<Result>>(unlinkTransfer));
            builder.AddComponentParameter(103, "HeadLine", new RenderFragment(headline => headline.AddMarkupContent(104, "\n        Введите PIN для отвязки операции\n    ")));
            builder.AddComponentParameter(105, "Content", new RenderFragment(RenderUnlinkTransferPinContent));
            builder.AddComponentReferenceCapture(121, value => dlgUnlinkTransferPin = (DialogPIN)value);
            builder.CloseComponent();
            builder.AddMarkupContent(122, "\n\n");

            // Receives the current task and is opened by ClickChangeSource or ClickChangeDest for
            // managed task types.
            builder.OpenComponent<TaskChangeManagedAccount>(123);
            builder.AddComponentParameter(124, "Task", task);
            builder.AddComponentReferenceCapture(125, value => managedAccountChange = (TaskChangeManagedAccount)value);
            builder.CloseComponent();
        }

        private void RenderTitle(RenderTreeBuilder builder)
        {
            // Uses the route id rather than task.ID, so the number shows before the task loads;
            // the state stays empty until then.
            builder.AddMarkupContent(2, "\n        Задача № ");
            builder.OpenElement(3, "strong");
            builder.AddContent(4, id);
            builder.CloseElement();
            builder.AddMarkupContent(5, " статус ");
            builder.OpenElement(6, "strong");
            builder.AddContent(7, task?.State);
            builder.CloseElement();
        }

        private void RenderContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "row");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "col-sm-10 row");
            // TaskInfo raises the page's handlers through these callbacks, so every edit of the
            // task starts from this panel; its Blocked value comes from blockedSum.
            builder.OpenComponent<TaskInfo>(13);
            builder.AddComponentParameter(14, "Task", task);
            builder.AddComponentParameter(15, "OnFillDest", new Func<Task>(ClickFillDest));
            builder.AddComponentParameter(16, "OnFillSource", new Func<Task>(ClickFillSource));
            builder.AddComponentParameter(17, "OnChangeDest", new Func<Task>(ClickChangeDest));
            builder.AddComponentParameter(18, "OnChangeSource", new Func<Task>(ClickChangeSource));
            builder.AddComponentParameter(19, "OnLinkTransfer", new Func<Task>(ClickLinkTransfer));
            builder.AddComponentParameter(20, "OnUnlinkTransfer", new Func<shared.Transfer, Task>(ClickUnlinkTransfer));
            builder.AddComponentParameter(21, "Blocked", blockedSum);
            builder.AddComponentParameter(22, "OnBlockSum", new Func<Task>(OnBlockSum));
            builder.AddComponentParameter(23, "OnUnblockSum", new Func<Task>(OnUnblockSum));
            builder.AddComponentReferenceCapture(24, value => taskInfo = (TaskInfo)value);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(25, "\n            ");

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "col-sm-2");
            builder.OpenComponent<TaskStateEdit>(28);
            // After a state edit the page reloads the task through the same refresh the timer
            // uses.
            builder.AddComponentParameter(29, "OnStateChanged", new Func<Task>(refresh));
            builder.AddComponentParameter(30, "Task", task);
            builder.CloseComponent();
            builder.AddMarkupContent(31, "\n                ");

            builder.OpenElement(32, "button");
            builder.AddAttribute(33, "type", "button");
            builder.AddAttribute(34, "style", "width:100%");
            builder.AddAttribute(35, "class", "btn btn-dark mt-4 flex-fill");
            builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, noCommission));
            builder.AddMarkupContent(37, "Комиссия клиенту");
            builder.CloseElement();
            builder.AddMarkupContent(38, "\n                ");

            builder.OpenElement(39, "button");
            builder.AddAttribute(40, "type", "button");
            builder.AddAttribute(41, "style", "width:100%");
            builder.AddAttribute(42, "class", "btn btn-dark mt-4 flex-fill");
            builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, copyTask));
            builder.AddMarkupContent(44, "Скопировать задачу");
            builder.CloseElement();
            builder.AddMarkupContent(45, "\n                ");

            builder.OpenComponent<ErrorResultMessage>(46);
            builder.AddComponentParameter(47, "Response", answer);
            builder.AddComponentParameter(48, "Css", "mb-3");
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        private void SetChangeDestVisible(bool value)
        {
            changeDestVisible = value;
        }

        /// <summary>
        /// The returned fragment reads dest when it renders, so it shows whatever ClickChangeDest
        /// last stored.
        /// </summary>
        private RenderFragment RenderChangeDestBody(IPopupElementInfo popupContext)
        {
            return builder =>
            {
                builder.OpenComponent<AccountEdit>(56);
                builder.AddComponentParameter(57, "Account", dest);
                builder.AddComponentParameter(58, "OnCancel", new Func<Task>(CloseChangeDest));
                builder.AddComponentParameter(59, "OnChange", new Func<shared.PaySysAccount, Task>(SaveChangeDest));
                builder.CloseComponent();
            };
        }

        private void SetChangeSourceVisible(bool value)
        {
            changeSourceVisible = value;
        }

        private RenderFragment RenderChangeSourceBody(IPopupElementInfo popupContext)
        {
            return builder =>
            {
                builder.OpenComponent<AccountEdit>(67);
                builder.AddComponentParameter(68, "Account", source);
                builder.AddComponentParameter(69, "OnCancel", new Func<Task>(CloseChangeSource));
                builder.AddComponentParameter(70, "OnChange", new Func<shared.PaySysAccount, Task>(SaveChangeSource));
                builder.CloseComponent();
            };
        }

        private void RenderChangeDestPinContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(78, "p");
            builder.AddAttribute(79, "class", "dlg-main");
            builder.AddMarkupContent(80, "Новый счет получатель: ");
            builder.AddContent(81, dest?.Record);
            builder.AddContent(82, " ");
            builder.AddContent(83, dest?.Currency?.Name);
            builder.CloseElement();
        }

        private void RenderChangeSourcePinContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(92, "p");
            builder.AddAttribute(93, "class", "dlg-main");
            builder.AddMarkupContent(94, "Новый счет плательщик: ");
            builder.AddContent(95, source?.Record);
            builder.AddContent(96, " ");
            builder.AddContent(97, source?.Currency?.Name);
            builder.CloseElement();
        }

        private void RenderUnlinkTransferPinContent(RenderTreeBuilder builder)
        {
            // Renders no body when no transfer has been chosen.
            if (unlinkingTransfer == null) return;

            builder.OpenElement(106, "p");
            builder.AddAttribute(107, "class", "dlg-main");
            builder.AddMarkupContent(108, "\n                Операция ");
            builder.AddContent(109, unlinkingTransfer.ID);
            builder.AddMarkupContent(110, " источник ");
            builder.AddContent(111, unlinkingTransfer.Source?.Record);
            builder.AddMarkupContent(112, " получатель  ");
            builder.AddContent(113, unlinkingTransfer.Dest?.Record);
            builder.AddMarkupContent(114, "\n                сумма ");
            // Uses the recipient amount when it is positive, else the payer amount; for example
            // SumDest 0 and SumSource 150 show 150.
            var sum = unlinkingTransfer.SumDest > 0 ? unlinkingTransfer.SumDest : unlinkingTransfer.SumSource;
            // Relies on task being loaded; the amount is formatted in the task's currency.
            builder.AddContent(115, MoneyHtml.Html(new shared.Money(sum, task!.CurrencyID, task.Currency), MoneyFormatVariants.Pay, true));
            builder.CloseElement();

            // unlinkTransfer keeps the last answer here; ClickUnlinkTransfer clears it.
            if (unlinkResponse != null && unlinkResponse.Code != 0)
            {
                builder.OpenElement(116, "div");
                builder.AddAttribute(117, "class", "alert alert-danger mt-3");
                builder.AddAttribute(118, "role", "alert");
                builder.AddMarkupContent(119, "Ошибка отвязки: ");
                builder.AddContent(120, unlinkResponse.Description);
                builder.CloseElement();
            }
        }

        public void Dispose()
        {
            refresher?.Dispose();
        }

        protected override void OnInitialized()
        {
            // Starts periodic reloading of the task with 5000 as PageRefresh's second argument;
            // Dispose releases the refresher.
            refresher = PageRefresh.Run(refresh, 5000);
        }

        protected async Task refresh()
        {
            try
            {
                int taskid = int.Parse(id!);
                var ret = await repository!.GetTask(taskid);
                if (ret.Code == 0)
                {
                    task = ret.Value;
                    // Rendering here shows the new task before the blocking-sum request returns;
                    // the second call then shows the Blocked state.
                    StateHasChanged();
                    setBlockedSum(await repository.TaskBlockingSum(taskid));
                    StateHasChanged();
                }
                else Console.WriteLine(ret.Description);
            }
            catch (Exception err)
            {
                // Failures, including a bad id, are only written to the console, so the page keeps
                // the last loaded task.
                Console.WriteLine(XException.MessageTrace(err));
            }
        }

        private async Task<Result> ChangeSourcePinSubmit(string PIN)
        {
            try
            {
                // source holds the account chosen in SaveChangeSource; the PIN typed by the user
                // goes with it.
                var response = await repository!.TaskChangeSource(int.Parse(id!), PIN, source!);
                if (response.Success)
                {
                    // On failure task is left as it was.
                    task = response.Value;
                }
                // The handler runs as the dialog's callback, so the re-render is queued through
                // InvokeAsync; the response is returned for the dialog to act on.
                await InvokeAsync(StateHasChanged);
                return response;
            }
            catch (Exception err)
            {
                // Exceptions become a failed Result so the dialog always gets a value back.
                return new Result(err);
            }
        }

        private async Task ClickFillSource()
        {
            // Runs only while the task has no payer account; a successful fill navigates to the
            // new account's page.
            if (task?.SourceID == null)
            {
                var response = await repository!.TaskFillSource(task!.ID);
                if (response.Code == 0)
                {
                    UriHelper?.NavigateTo($"/payaccount/{response.Value.ID}");
                }
            }
        }

        private async Task ClickFillDest()
        {
            if (task?.DestID == null)
            {
                var response = await repository!.TaskFillDest(task!.ID);
                if (response.Code == 0)
                {
                    UriHelper?.NavigateTo($"/payaccount/{response.Value.ID}");
                }
            }
        }

        private async Task ClickChangeSource()
        {
            if (task?.Source != null)
            {
                // Payer changes for OutTypes tasks go through the managed-account dialog; other
                // types edit a PaySysAccount in the popup.
                if (shared.TransferTask.OutTypes.Contains(task.Type))
                {
                    await managedAccountChange!.Open();
                }
                else
                {
                    this.source = task?.Source;
                    changeSourceVisible = true;
                    StateHasChanged();
                }
            }
        }

        private async Task CloseChangeSource()
        {
            changeSourceVisible = false;
            StateHasChanged();
        }

        /// <summary>
        /// Closes the popup before opening the PIN dialog, so the two are not shown together.
        /// </summary>
        private async Task SaveChangeSource(shared.PaySysAccount account)
        {
            this.source = account;
            await CloseChangeSource();
            await dlgChangeSourcePin!.Open();
        }

        private async Task<Result> ChangeDestPinSubmit(string PIN)
        {
            try
            {
                // dest holds the account chosen in SaveChangeDest.
                var response = await repository!.TaskChangeDest(int.Parse(id!), PIN, dest!);
                if (response.Success)
                {
                    task = response.Value;
                }
                await InvokeAsync(StateHasChanged);
                return response;
            }
            catch (Exception err)
            {
                return new Result(err);
            }
        }

        private async Task ClickChangeDest()
        {
            if (task?.Dest != null)
            {
                // Recipient changes for InTypes tasks go through the managed-account dialog;
                // others use the recipient popup.
                if (shared.TransferTask.InTypes.Contains(task.Type))
                {
                    await managedAccountChange!.Open();
                }
                else
                {
                    dest = task?.Dest;
                    changeDestVisible = true;
                    StateHasChanged();
                }
            }
        }

        private async Task CloseChangeDest()
        {
            changeDestVisible = false;
            StateHasChanged();
        }
        private async Task SaveChangeDest(shared.PaySysAccount account)
        {
            dest = account;
            await CloseChangeDest();
            await dlgChangeDestPin!.Open();
        }

        private async Task ClickLinkTransfer()
        {
            UriHelper?.NavigateTo($"/transferlinktask/{task!.ID}");
        }


        private async Task ClickUnlinkTransfer(shared.Transfer transfer)
        {
            if (transfer != null)
            {
                // unlinkResponse is cleared so an error from an earlier attempt does not show in
                // the new dialog.
                unlinkingTransfer = transfer;
                unlinkResponse = null;
                await dlgUnlinkTransferPin!.Open();
            }
        }

        private async Task<Result> unlinkTransfer(string PIN)
        {
            // Without a chosen transfer it returns a Result with code 3000 and calls nothing.
            if (unlinkingTransfer == null) return new Result(3000, null);
            try
            {
                // Stored in unlinkResponse so the dialog body can show a failure's description.
                unlinkResponse = await repository!.TaskUnlinkTransfer(unlinkingTransfer.ID, PIN);
                if (unlinkResponse.Success)
                {
                    task = unlinkResponse.Value;
                }
                await InvokeAsync(StateHasChanged);
                return unlinkResponse;
            }
            catch (Exception err)
            {
                return new Result(err);
            }
        }

        /// <summary>
        /// Code 0 maps to true and code -2 to false; every other code gives null.
        /// </summary>
        private void setBlockedSum(Result<shared.BlockReserveSum> block)
        {
            if(block.Code == 0)
            {
                blockedSum = true;
            }
            else if (block.Code == -2)
            {
                blockedSum = false;
            }
            else
            {
                blockedSum = null;
            }
        }

        private async Task OnBlockSum()
        {
            int taskid = int.Parse(id!);
            // The block call's own answer sets blockedSum, so the panel reflects the server's
            // reply without a full refresh.
            setBlockedSum(await repository!.TaskBlockSum(taskid));
            StateHasChanged();
        }

        private async Task OnUnblockSum()
        {
            int taskid = int.Parse(id!);
            setBlockedSum(await repository!.TaskUnblockSum(taskid));
            StateHasChanged();
        }

        private async Task noCommission()
        {
            int taskid = int.Parse(id!);
            // On success the returned task replaces the current one; on failure nothing changes on
            // screen.
            var response = await repository!.TaskNoCommission(taskid);
            if(response.Code == 0)
            {
                task = response.Value;
                StateHasChanged();
            }
        }

        private async Task copyTask()
        {
            int taskid = int.Parse(id!);
            // A successful copy leads to the exchange page of the new copy; otherwise the
            // re-render lets ErrorResultMessage show the error.
            answer = await repository!.TaskCopy(taskid);
            if (answer.Code == 0)
            {
                UriHelper!.NavigateTo($"/exchange/{answer.Value.ExchangeID}");
            }
            else
            {
                StateHasChanged();
            }
        }
    }
}
