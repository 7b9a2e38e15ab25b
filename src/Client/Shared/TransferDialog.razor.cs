/*
 * Shows one transfer in a modal dialog and lets the operator set its status to Выполнена or
 * Отменена after entering a PIN. Open stores the transfer, shows the modal through a JS call,
 * re-renders, and then sets TransferId on the embedded TransferRawInfo, whose setter starts
 * loading the raw history. Each status button opens its own DialogPIN. That dialog passes the
 * entered PIN to successContinue or cancelContinue, which call repository.TransferManualState and,
 * on success, replace Transfer and reload the raw history. The rawInfo and PIN references are only
 * assigned during rendering, so Open, close and the buttons rely on the component having rendered
 * at least once.
 */
#pragma warning disable 1591

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using shared;
using templates;

namespace manager.client.Shared
{
    /// <summary>
    /// Диалог одного трансфера
    /// </summary>
    public partial class TransferDialog : ComponentBase
    {
        // Загружаемые данные в диалоге
        private Transfer Transfer { get; set; }

        // Ссылка на диалог PIN-кода для смены статуса транзакции. Рендерится автоматически
        private DialogPIN transferSuccessPIN { get; set; }
        /// <summary>
        /// The PIN dialog for the Отменена status. Like transferSuccessPIN, it is assigned by a
        /// reference capture in BuildRenderTree and stays null until the first render.
        /// </summary>
        private DialogPIN transferCancelPIN { get; set; }

        // Разметка диалога
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The integer arguments are Blazor sequence numbers that the diff uses to match frames
            // between renders, so they must stay fixed constants. The wrapper id is the second
            // selector passed to JsFunctions.closeDialog in close.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", "wrapDlgTransferInfo");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "modal");
            // This id is the selector that both Open and close pass to the JS dialog functions.
            builder.AddAttribute(4, "id", "dlgTransferInfo");
            builder.AddAttribute(5, "role", "dialog");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "modal-dialog");
            builder.AddAttribute(8, "style", "max-width:800px;");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "modal-content");

            // Заголовок
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "modal-header");
            builder.OpenElement(13, "h4");
            builder.AddAttribute(14, "class", "modal-title");
            builder.AddMarkupContent(15, "Операция ");
            // Transfer is null until Open runs, so the first render shows the title without an ID
            // instead of throwing.
            builder.AddContent(16, Transfer?.ID);
            builder.CloseElement();
            builder.AddMarkupContent(17, "\n                    ");
            builder.OpenElement(18, "button");
            builder.AddAttribute(19, "type", "button");
            builder.AddAttribute(20, "class", "close");
            // The header cross and the footer "Закрыть" button share the same close handler.
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, close));
            builder.AddContent(22, "×");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(23, "\n                ");

            // Детализация
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "modal-body");
            builder.OpenComponent<TransferRawInfo>(26);
            // rawInfo is assigned here after rendering; Open and close dereference it without a
            // null check.
            builder.AddComponentReferenceCapture(27, value => rawInfo = (TransferRawInfo)value);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(28, "\n                ");

            // Кнопки
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "modal-footer");
            builder.OpenElement(31, "button");
            builder.AddAttribute(32, "type", "button");
            builder.AddAttribute(33, "class", "btn btn-success");
            // This button only opens the PIN dialog; the status changes later, in successContinue.
            builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, success));
            builder.AddMarkupContent(35, "Выполнена");
            builder.CloseElement();
            builder.AddMarkupContent(36, "\n                    ");
            builder.OpenElement(37, "button");
            builder.AddAttribute(38, "type", "button");
            builder.AddAttribute(39, "class", "btn btn-danger");
            builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, cancel));
            builder.AddMarkupContent(41, "Отменена");
            builder.CloseElement();
            builder.AddMarkupContent(42, "\n                    ");
            builder.OpenElement(43, "button");
            builder.AddAttribute(44, "type", "button");
            builder.AddAttribute(45, "class", "btn btn-outline-secondary");
            builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, close));
            builder.AddMarkupContent(47, "Закрыть");
            builder.CloseElement();
            builder.CloseElement();

            // These four CloseElement calls close modal-content, modal-dialog, modal and the
            // wrapper, in that order.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(48, "\n\n");

            // PIN для статуса "Выполнена"
            builder.OpenComponent<DialogPIN>(49);
            builder.AddComponentParameter(50, "ID", "transferSuccess");
            // DialogPIN passes the entered PIN string to successContinue and receives its Result
            // back.
            builder.AddComponentParameter(51, "OnSubmit", new Func<string, Task<Result>>(successContinue));
            builder.AddAttribute(52, "HeadLine", (RenderFragment)(b =>
                b.AddMarkupContent(53, "\n        Введите PIN для смены статуса\n    ")));
            builder.AddAttribute(54, "Content", (RenderFragment)(b =>
            {
                b.OpenElement(55, "p");
                b.AddAttribute(56, "class", "dlg-main");
                b.AddMarkupContent(57, "Для задачи: ");
                // The fragment reads Transfer when it is rendered, so after a status change it
                // shows the current ID.
                b.AddContent(58, Transfer?.ID);
                b.AddMarkupContent(59, " - Выполнена");
                b.CloseElement();
            }));
            builder.AddComponentReferenceCapture(60, value => transferSuccessPIN = (DialogPIN)value);
            builder.CloseComponent();
            builder.AddMarkupContent(61, "\n\n");

            // PIN для статуса "Отменена"
            builder.OpenComponent<DialogPIN>(62);
            builder.AddComponentParameter(63, "ID", "transferCancel");
            // The same wiring as the success dialog, but it submits to cancelContinue.
            builder.AddComponentParameter(64, "OnSubmit", new Func<string, Task<Result>>(cancelContinue));
            builder.AddAttribute(65, "HeadLine", (RenderFragment)(b =>
                b.AddMarkupContent(66, "\n        Введите PIN для смены статуса\n    ")));
            builder.AddAttribute(67, "Content", (RenderFragment)(b =>
            {
                b.OpenElement(68, "p");
                b.AddAttribute(69, "class", "dlg-main");
                b.AddMarkupContent(70, "Для задачи: ");
                b.AddContent(71, Transfer?.ID);
                b.AddMarkupContent(72, " - Отменена");
                b.CloseElement();
            }));
            builder.AddComponentReferenceCapture(73, value => transferCancelPIN = (DialogPIN)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Открытие диалога
        /// </summary>
        /// <param name="transfer"></param>
        public async Task Open(Transfer transfer)
        {
            // Transfer is set before StateHasChanged so that the header and both PIN texts render
            // the new ID.
            Transfer = transfer;

            // The returned string is ignored; only the JS call's completion is awaited.
            await jsRuntime.InvokeAsync<string>("JsFunctions.openDialog", "#dlgTransferInfo");

            StateHasChanged();

            // The TransferRawInfo setter starts LoadContent in the background for any non-blank
            // value, so this line triggers the history load. Passing a null transfer to Open
            // throws here.
            rawInfo.TransferId = Transfer.ID.ToString();
        }

        // Ссылка на детализацию трансфера
        private TransferRawInfo rawInfo;

        // Закрытие диалога
        private async Task close()
        {
            // Setting TransferId to null empties the child's content, so its next render shows
            // Loading unless an error from an earlier load is still set.
            rawInfo.TransferId = null;

            await jsRuntime.InvokeAsync<bool>("JsFunctions.closeDialog", "#dlgTransferInfo", "#wrapDlgTransferInfo");
        }

        // НАЖАТИЕ КНОПКИ "Выполнена"
        private async Task success()
        {
            // Only shows the PIN prompt; successContinue runs when the PIN is submitted.
            await transferSuccessPIN.Open();
        }

        // Смена статуса на Выполнена
        private async Task<Result> successContinue(string pin)
        {
            try
            {
                // The repository receives the transfer ID, the target state and the raw PIN; its
                // answer has Success and Value and is returned as a Result.
                var answer = await repository.TransferManualState(Transfer.ID, TransferStates.Success, pin);

                if (answer.Success)
                {
                    // Only on success is the returned transfer taken as current. Re-setting
                    // TransferId reloads the history through LoadContent with its default
                    // update=false.
                    Transfer = answer.Value;

                    rawInfo.TransferId = Transfer.ID.ToString();
                }

                // InvokeAsync marshals the render onto the renderer's dispatcher. The render runs
                // whether or not the change succeeded.
                await InvokeAsync(StateHasChanged);

                return answer;
            }
            catch (Exception e)
            {
                // Exceptions are not rethrown; they are wrapped in a Result and returned to the
                // PIN dialog like any other answer.
                return new Result(e);
            }
        }

        // НАЖАТИЕ КНОПКИ "Отменена"
        private async Task cancel()
        {
            // Only shows the PIN prompt; cancelContinue runs when the PIN is submitted.
            await transferCancelPIN.Open();
        }

        // Смена статуса на Отменена
        private async Task<Result> cancelContinue(string pin)
        {
            try
            {
                // The same call as in successContinue, with TransferStates.Cancel as the target
                // state.
                var answer = await repository.TransferManualState(Transfer.ID, TransferStates.Cancel, pin);

                if (answer.Success)
                {
                    Transfer = answer.Value;

                    rawInfo.TransferId = Transfer.ID.ToString();
                }

                await InvokeAsync(StateHasChanged);

                return answer;
            }
            catch (Exception e)
            {
                // As in successContinue, a failure is returned as a Result rather than thrown.
                return new Result(e);
            }
        }

        // Ссылка на репозиторий
        [Inject]
        IManagerRepository repository { get; set; }
        // Ссылка на jsRuntime
        [Inject]
        private IJSRuntime jsRuntime { get; set; }
    }
}
