/*
 * Shows one dividend accrual chosen in the cascading CostBalanceList and lets the user delete it.
 * Whenever parameters are set and the list's current selection is a dividend operation, the
 * component fetches that dividend from the repository by its operation id and re-renders. The
 * render shows a summary block and a table of the dividend's lines, and it keeps a confirmation
 * popup mounted whose visibility is bound to deleteDividendVisible. Confirming in the popup calls
 * delete, which asks the repository to remove the dividend; on success it hides the popup, clears
 * the selection and refreshes the list, and on failure it leaves the reason in deleteMessage for
 * the popup to show.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using shared;
using templates;

namespace manager.client.Shared
{
    public class DividendInfo : ComponentBase
    {
        /// <summary>
        /// Stays null until the first successful load; while it is null the summary block is
        /// skipped and the table shows the loading indicator.
        /// </summary>
        private AccrualDividend dividend { get; set; }
        /// <summary>
        /// Supplied by an ancestor as a cascading value; its Selected entry decides which dividend
        /// is loaded and which one may be deleted.
        /// </summary>
        [CascadingParameter] private CostBalanceList list { get; set; }
        [Inject] LocalStorage storage { get; set; }
        /// <summary>
        /// Error text shown inside the delete popup; delete empties it at the start of each
        /// attempt.
        /// </summary>
        private string deleteMessage { get; set; }
        [Inject] IManagerRepository repository { get; set; }
        /// <summary>
        /// Bound two-way to the popup's Visible parameter: the header button sets it to true, the
        /// popup writes false back when closed, and a successful delete also sets it to false.
        /// </summary>
        bool deleteDividendVisible = false;


        /// <summary>
        /// Fetches the dividend by id and re-renders; any exception is only written to the console,
        /// so the previous value of dividend stays as it was.
        /// </summary>
        private async Task loadDividend(int dividendId)
        {
            try
            {
                dividend = await repository.GetDividend(dividendId);
                StateHasChanged();
            }
            catch (Exception e)
            {
                Console.WriteLine("Dividend load error " + e.Message);
            }
        }

        protected override async Task OnParametersSetAsync()
        {
            // The null-conditional chain yields null when there is no list or no selection, and
            // null never equals Dividend, so nothing is loaded in those cases.
            if (list?.Selected?.OperationType == ObjectLinkTypes.Dividend)
            {
                await loadDividend(list.Selected.OperationId);
                StateHasChanged();
            }
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "d-flex flex-column align-items-stretch flex-fill");
            // The header and summary fields appear only after a dividend has loaded; the lines
            // table below is rendered in every case.
            if (dividend != null)
            {
                __builder.OpenElement(2, "div");
                __builder.AddAttribute(3, "class", "d-flex justify-content-between mb-2 align-items-center");
                __builder.OpenElement(4, "span");
                __builder.AddAttribute(5, "class", "mb-0");
                __builder.AddContent(6, dividend.Description);
                __builder.CloseElement();
                __builder.AddContent(7, " ");
                __builder.OpenElement(8, "button");
                __builder.AddAttribute(9, "class", "btn btn-danger");
                // The handler only raises the flag; because it is an EventCallback bound to this
                // component, the component re-renders afterwards and the popup receives Visible =
                // true.
                __builder.AddAttribute(10, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new Action(() => {deleteDividendVisible = true;}    )));
                __builder.AddMarkupContent(11, "Удалить");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(12, "\n        ");
                __builder.OpenElement(13, "div");
                __builder.AddAttribute(14, "class", "alert alert-warning row mx-0 small");
                __builder.AddAttribute(15, "role", "alert");
                __builder.AddAttribute(16, "style", "height:7em");
                __builder.OpenElement(17, "ul");
                __builder.AddAttribute(18, "class", "list-group list-group-flush col-sm");
                __builder.OpenElement(19, "li");
                __builder.AddAttribute(20, "class", "d-flex justify-content-between lh-condensed");
                __builder.AddMarkupContent(21, "<div><span>Операция</span></div>");
                __builder.OpenElement(22, "strong");
                __builder.AddContent(23, ObjectLinkExt.ToText(dividend.TypeId));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(24, "\n                ");
                __builder.OpenElement(25, "li");
                __builder.AddAttribute(26, "class", "d-flex justify-content-between lh-condensed");
                __builder.AddMarkupContent(27, "<div><span>ID</span></div>");
                __builder.OpenElement(28, "strong");
                __builder.AddContent(29, dividend.ID);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(30, "\n                ");
                __builder.OpenElement(31, "li");
                __builder.AddAttribute(32, "class", "d-flex justify-content-between lh-condensed");
                __builder.AddMarkupContent(33, "<div><span>Начало</span></div>");
                __builder.OpenElement(34, "strong");
                __builder.AddContent(35, XDateTime.View(dividend.Stamp, "dd.MM.yy HH:mm:ss"));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(36, "\n            ");
                __builder.OpenElement(37, "ul");
                __builder.AddAttribute(38, "class", "list-group list-group-flush col-sm");
                __builder.OpenElement(39, "li");
                __builder.AddAttribute(40, "class", "d-flex justify-content-between lh-condensed");
                __builder.AddMarkupContent(41, "<div><span>Сумма</span></div>");
                __builder.OpenElement(42, "strong");
                // The balance change is passed through storage.DisplaySum before formatting, while
                // each line's sum at the table below is built straight from its own Sum and
                // Currency.
                __builder.AddContent(43, MoneyHtml.Html(storage.DisplaySum(dividend.BalanceChange), MoneyFormatVariants.Pay, true));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(44, "\n                ");
                __builder.OpenElement(45, "li");
                __builder.AddAttribute(46, "class", "d-flex justify-content-between lh-condensed");
                __builder.AddMarkupContent(47, "<div><span>Статус</span></div>");
                __builder.OpenElement(48, "strong");
                __builder.AddContent(49, dividend.State);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(50, "\n                ");
                __builder.OpenElement(51, "li");
                __builder.AddAttribute(52, "class", "d-flex justify-content-between lh-condensed");
                __builder.AddMarkupContent(53, "<div><span>Владелец</span></div>");
                __builder.OpenElement(54, "strong");
                // A missing owner renders as empty text instead of throwing.
                __builder.AddContent(55, dividend.Owner?.Name);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.OpenElement(56, "div");
            __builder.AddAttribute(57, "id", "wrapDividendLines");
            __builder.AddAttribute(58, "class");
            __builder.OpenElement(59, "table");
            __builder.AddAttribute(60, "class", "table table-striped table-bordered");
            __builder.AddAttribute(61, "style", "width:100%");
            __builder.AddMarkupContent(62, "<thead><tr><th>\n                        ID\n                    </th>\n                    <th>\n                        Получатель\n                    </th>\n                    <th>\n                        Сумма\n                    </th></tr></thead>\n            ");
            __builder.OpenElement(63, "tbody");
            // Covers both "no dividend yet" and "dividend without lines". The Loading component
            // then spans all three columns, while an empty but non-null Lines list produces an
            // empty tbody.
            if (dividend?.Lines == null)
            {
                __builder.OpenElement(64, "tr");
                __builder.OpenElement(65, "td");
                __builder.AddAttribute(66, "colspan", "3");
                __builder.OpenComponent<global::manager.client.Shared.Loading>(67);
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else
            {
                // Row counter starting at 1, so the rows are classed odd, even, odd and so on,
                // matching the striped table styling.
                int n = 1;
                foreach (var line in dividend.Lines)
                {
                    __builder.OpenElement(68, "tr");
                    __builder.AddAttribute(69, "role", "row");
                    __builder.AddAttribute(70, "class", n % 2 == 0 ? "even" : "odd");
                    __builder.OpenElement(71, "td");
                    __builder.AddContent(72, line.ID);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(73, "\n                            ");
                    __builder.OpenElement(74, "td");
                    __builder.AddContent(75, line.ReceiverID);
                    __builder.AddContent(76, " ");
                    // The receiver id is always printed; the name follows only when Receiver is
                    // present.
                    __builder.AddContent(77, line.Receiver?.Name);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(78, "\n                            ");
                    __builder.OpenElement(79, "td");
                    __builder.AddContent(80, MoneyHtml.Html(new Money(line.Sum, line.Currency), MoneyFormatVariants.Pay, true));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    n++;
                }
            }
            // These four closes end, in order, the tbody, the table, the wrapDividendLines div and
            // the outer flex div opened at the top of the method.
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(81, "\n\n");
            // The popup is part of every render, whether or not a dividend has loaded; only its
            // Visible parameter decides whether it shows.
            __builder.OpenComponent<global::DevExpress.Blazor.DxPopup>(82);
            __builder.AddComponentParameter(83, "HeaderText", "Удаление выплаты");
            __builder.AddComponentParameter(84, "CssClass", "big-popup h-85");
            __builder.AddComponentParameter(85, "ShowFooter", true);
            __builder.AddComponentParameter(86, "Visible", deleteDividendVisible);
            // Two-way binding, so closing the popup through its own controls writes false back
            // into deleteDividendVisible.
            __builder.AddComponentParameter(87, "VisibleChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Boolean>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => deleteDividendVisible = __value, deleteDividendVisible)));
            __builder.AddAttribute(88, "BodyContentTemplate", (Microsoft.AspNetCore.Components.RenderFragment<DevExpress.Blazor.IPopupElementInfo>)((popupContext) => (__builder2) => {
                __builder2.OpenElement(89, "p");
                __builder2.AddMarkupContent(90, "Вы уверены что хотите удалить начисление вознаграждений ");
                // The prompt shows the selected operation id rather than dividend.ID; delete only
                // proceeds when the two match.
                __builder2.AddContent(91, list?.Selected?.OperationId);
                __builder2.CloseElement();
                // The error block appears only after a failed attempt has filled deleteMessage
                // with non-blank text.
                if (!string.IsNullOrWhiteSpace(deleteMessage))
                {
                    __builder2.OpenElement(92, "div");
                    __builder2.AddAttribute(93, "class", "alert alert-warning mb-3");
                    __builder2.AddAttribute(94, "role", "alert");
                    __builder2.AddMarkupContent(95, "Ошибка удаления: ");
                    __builder2.AddContent(96, deleteMessage);
                    __builder2.CloseElement();
                }
            }
            ));
            __builder.AddAttribute(97, "FooterContentTemplate", (Microsoft.AspNetCore.Components.RenderFragment<DevExpress.Blazor.IPopupElementInfo>)((popupContext) => (__builder2) => {
                __builder2.OpenElement(98, "button");
                __builder2.AddAttribute(99, "type", "button");
                __builder2.AddAttribute(100, "class", "btn btn-danger");
                // The footer button calls delete directly; as an EventCallback on this component,
                // it also triggers a re-render when the task completes.
                __builder2.AddAttribute(101, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, delete));
                __builder2.AddMarkupContent(102, "Удалить");
                __builder2.CloseElement();
            }
            ));
            __builder.CloseComponent();

        }
        /// <summary>
        /// Deletes the currently loaded dividend after checking that it still matches the list's
        /// selection, then either resets the list or stores an error for the popup.
        /// </summary>
        async Task delete()
        {
            try
            {
                // Clears the error from any earlier attempt, so a stale message is not shown after
                // a retry.
                deleteMessage = "";
                // Both conditions must hold: the selection must still be a dividend, and its id
                // must equal the loaded dividend's id. For example, with selection id 42 and a
                // loaded dividend whose id is 41 from an earlier load, nothing is sent and the
                // popup stays open with no message.
                if (list?.Selected?.OperationType == ObjectLinkTypes.Dividend && dividend?.ID == list?.Selected.OperationId)
                {
                    var sendResult = await repository.DividendDelete(dividend.ID);
                    // The result code 0 is treated as success; any other code keeps the popup open
                    // and shows the returned Description.
                    if (sendResult.Code == 0)
                    {
                        deleteDividendVisible = false;
                        // Clearing the selection before Refresh means a later OnParametersSetAsync
                        // finds no selected dividend and does not load the deleted one again.
                        list.Selected = null;
                        await list.Refresh();
                    }
                    else
                    {
                        deleteMessage = sendResult.Description;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                // Exceptions from the repository or the refresh are logged to the console and also
                // shown in the popup through deleteMessage.
                deleteMessage = e.Message;
            }

            // Re-renders in every outcome so that the popup either closes or displays the new
            // error text.
            StateHasChanged();

        }

    }

}
