/*
 * Shows a popup for swapping a transfer task's source or destination managed account, and a PIN
 * dialog that confirms the swap. When the Task parameter arrives, OnParametersSetAsync asks the
 * repository for candidates: source accounts if the task type is in TransferTask.OutTypes,
 * otherwise destination accounts. It splits them into the task's present account and the choices.
 * Open shows the popup, clicking a card sets the selection, and the button opens the PIN dialog.
 * Submitting the PIN calls the matching repository change method and closes the popup if Code is
 * 0. The shared res field carries both load and submit errors into one alert.
 */
#pragma warning disable 1591

namespace manager.client.Shared
{
    using manager.client.Pages;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using shared;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Threading.Tasks;
    using templates;

    /// <summary>
    /// Markup is built by hand in BuildRenderTree rather than from a template, so every element and
    /// attribute is an explicit builder call.
    /// </summary>
    public class TaskChangeManagedAccount : ComponentBase
    {
        /// <summary>
        /// Candidate accounts with the task's present account taken out; null before loading or
        /// after a failed load.
        /// </summary>
        List<PaySysManagedAccount> accounts;
        /// <summary>
        /// Chosen from the task type; it decides which repository methods are called and which
        /// header text is shown.
        /// </summary>
        bool isOutType;
        /// <summary>
        /// The task's present account, taken from the loaded list; null if no entry has its ID, and
        /// SingleOrDefault throws if more than one does.
        /// </summary>
        PaySysManagedAccount current;
        /// <summary>
        /// Holds whichever result came last, from loading or from submitting; the alert shows only
        /// when it is non-null with a non-zero Code.
        /// </summary>
        Result<object> res;
        TransferTask task;
        /// <summary>
        /// Filled by the reference capture during rendering, so it is null until the first render.
        /// </summary>
        DialogPIN dlgChangeSourceManPin;
        /// <summary>
        /// The account picked from the list, compared with cards by ID when highlighting.
        /// </summary>
        PaySysManagedAccount selected;
        /// <summary>
        /// Two-way bound to the popup, so closing it from the popup's own controls also sets this
        /// back to false.
        /// </summary>
        bool visible;

        /// <summary>
        /// Sequence numbers are fixed per source position, as Blazor diffing needs; repeated loop
        /// items and branches reuse the same numbers.
        /// </summary>
        protected override void BuildRenderTree (RenderTreeBuilder builder)
        {
            builder.OpenComponent<DevExpress.Blazor.DxPopup> (0);
            builder.AddAttribute (1, "CssClass", "big-popup");
            builder.AddAttribute (2, "ShowHeader", true);
            builder.AddAttribute (3, "ShowFooter", true);
            builder.AddAttribute (4, "Visible", visible);
            builder.AddAttribute (5, "VisibleChanged", EventCallback.Factory.Create<bool> (this, (bool value) => { visible = value; }));
            builder.AddAttribute (6, "HeaderContentTemplate", (RenderFragment<DevExpress.Blazor.IPopupElementInfo>) (popupContext => header =>
            {
                // Header reads "replace task sender" for outgoing types and "replace task
                // receiver" otherwise.
                if (isOutType)
                    header.AddMarkupContent (7, "<span>Замена отправителя задачи</span>");
                else
                    header.AddMarkupContent (8, "<span>Замена получателя задачи</span>");
            }));
            builder.AddAttribute (9, "BodyContentTemplate", (RenderFragment<DevExpress.Blazor.IPopupElementInfo>) (popupContext => body =>
            {
                body.OpenElement (10, "div");
                body.AddAttribute (11, "class", "d-flex flex-fill flex-column");
                body.AddMarkupContent (12, "<div class=\"d-flex\">Текущий выбранный счет:</div>");
                body.OpenElement (13, "div");
                body.AddAttribute (14, "class", "d-flex flex-fill justify-content-between p-3");
                // With no current account, the row still renders but stays empty.
                if (current != null)
                {
                    body.OpenElement (15, "span");
                    body.AddContent (16, current.Name);
                    body.CloseElement ();
                    body.OpenElement (18, "span");
                    body.AddContent (19, current.Account.Record);
                    body.CloseElement ();
                    body.OpenElement (21, "span");
                    body.AddContent (22, current.Creds.Name);
                    body.CloseElement ();
                    body.OpenElement (24, "span");
                    body.AddContent (25, MoneyHtml.Html (storage.DisplaySum (current.Free), MoneyFormatVariants.Pay, true));
                    body.CloseElement ();
                }
                body.CloseElement ();
                body.AddMarkupContent (27, "<div class=\"d-flex\">Список счетов для выбора:</div>");
                body.OpenElement (28, "div");
                body.AddAttribute (29, "class", "d-flex flex-fill mt-2 flex-column");
                // A null list makes accounts?.Count null, and null > 0 is false, so no cards are
                // drawn.
                if (accounts?.Count > 0)
                {
                    foreach (var account in accounts)
                    {
                        body.OpenElement (30, "div");
                        body.AddAttribute (31, "class", "border rounded d-flex flex-column flex-fill p-3 mt-2 " + (account.ID == selected?.ID ? "selected" : ""));
                        // Each foreach iteration has its own account variable, so each card's
                        // handler selects its own account.
                        body.AddAttribute (32, "onclick", EventCallback.Factory.Create<MouseEventArgs> (this, () => select (account)));
                        body.OpenElement (33, "div");
                        body.AddAttribute (34, "class", "d-flex flex-fill justify-content-between");
                        body.OpenElement (35, "span");
                        body.AddContent (36, account.Name);
                        body.CloseElement ();
                        body.OpenElement (38, "span");
                        body.AddContent (39, account.Account.Record);
                        body.CloseElement ();
                        body.OpenElement (41, "span");
                        body.AddContent (42, account.Creds.Name);
                        body.CloseElement ();
                        body.OpenElement (44, "span");
                        body.AddContent (45, MoneyHtml.Html (storage.DisplaySum (account.Free), MoneyFormatVariants.Pay, true));
                        body.CloseElement ();
                        body.CloseElement ();
                        body.OpenElement (47, "div");
                        body.AddAttribute (48, "class", "d-flex");
                        body.OpenComponent<TagsList> (49);
                        body.AddAttribute (50, "Tags", account.Tags);
                        body.AddAttribute (51, "Short", true);
                        body.CloseComponent ();
                        body.CloseElement ();
                        body.CloseElement ();
                    }
                }
                body.CloseElement ();
                // Code 0 counts as success; any other code, from loading or submitting, shows its
                // Description here.
                if (res != null && res.Code != 0)
                {
                    body.OpenElement (52, "div");
                    body.AddAttribute (53, "class", "d-flex flex-fill alert alert-danger mt-2");
                    body.AddAttribute (54, "role", "alert");
                    body.AddMarkupContent (55, "Ошибка запроса: ");
                    body.AddContent (56, res.Description);
                    body.CloseElement ();
                }
                body.CloseElement ();
            }));
            builder.AddAttribute (57, "FooterContentTemplate", (RenderFragment<DevExpress.Blazor.IPopupElementInfo>) (popupContext => footer =>
            {
                footer.OpenElement (58, "button");
                // Disabled until a card is picked; changeAccount repeats the null check.
                footer.AddAttribute (59, "disabled", selected == null);
                footer.AddAttribute (60, "class", "btn btn-primary");
                footer.AddAttribute (61, "onclick", EventCallback.Factory.Create<MouseEventArgs> (this, changeAccount));
                footer.AddMarkupContent (62, "Изменить");
                footer.CloseElement ();
            }));
            builder.CloseComponent ();

            // Rendered beside the popup, not inside it, and opened only through the captured
            // reference in changeAccount.
            builder.OpenComponent<DialogPIN> (64);
            builder.AddAttribute (65, "ID", "ChangeSourceManPIN");
            // The PIN entered in the dialog reaches ChangeSourceManPinSubmit, and its Result goes
            // back to the dialog.
            builder.AddAttribute (66, "OnSubmit", new Func<string, Task<Result>> (ChangeSourceManPinSubmit));
            builder.AddAttribute (67, "HeadLine", (RenderFragment) (headLine =>
            {
                headLine.AddMarkupContent (68, "Введите PIN для смены отправителя");
            }));
            builder.AddAttribute (69, "Content", (RenderFragment) (content =>
            {
                content.OpenElement (70, "p");
                content.AddAttribute (71, "class", "dlg-main");
                content.AddMarkupContent (72, "Новый счет отправитель: ");
                // Before a selection both values are null, so only the label and a space appear.
                content.AddContent (73, selected?.Name);
                content.AddContent (74, " ");
                content.AddContent (75, selected?.Account.Record);
                content.CloseElement ();
            }));
            builder.AddComponentReferenceCapture (76, value => dlgChangeSourceManPin = (DialogPIN) value);
            builder.CloseComponent ();
        }

        [Parameter]
        public TransferTask Task { get; set; } = null;

        /// <summary>
        /// Reloads candidates whenever parameters are set with a non-null Task; a null Task leaves
        /// earlier state unchanged.
        /// </summary>
        protected override async Task OnParametersSetAsync ()
        {
            if (Task != null)
            {
                task = Task;
                // Example: if task.Type is in OutTypes, sources are loaded and
                // TaskChangeManagedSource is used later.
                isOutType = TransferTask.OutTypes.Contains (task.Type);
                if (isOutType)
                {
                    var accs = await repository.GetSourcesForTask (task.ID);
                    // The load result is copied into res so that a failed load shows in the error
                    // alert. On any other Code the list and current account are dropped.
                    res = new Result<object> () { Code = accs.Code, Description = accs.Description };
                    if (accs.Code == 0)
                    {
                        // Example: loaded IDs 1, 2, 3 with SourceID 2 give choices [1, 3] and
                        // current 2.
                        accounts = accs.Value.Where (a => a.ID != task.SourceID).ToList ();
                        current = accs.Value.SingleOrDefault (a => a.ID == task.SourceID);
                    }
                    else { accounts = null; current = null; }
                    StateHasChanged ();
                }
                else
                {
                    // The destination branch follows the source branch, keyed on DestID instead of
                    // SourceID.
                    var accs = await repository.GetDestsForTask (task.ID);
                    res = new Result<object> () { Code = accs.Code, Description = accs.Description };
                    if (accs.Code == 0)
                    {
                        accounts = accs.Value.Where (a => a.ID != task.DestID).ToList ();
                        current = accs.Value.SingleOrDefault (a => a.ID == task.DestID);
                    }
                    else { accounts = null; current = null; }
                    StateHasChanged ();
                }
            }
        }

        /// <summary>
        /// Only records the pick; the change happens after the PIN is submitted.
        /// </summary>
        private void select (PaySysManagedAccount account)
        {
            selected = account;
        }

        /// <summary>отображает диалог выбора счета для смены отправителя или получателя из задачи</summary>
        public async Task Open ()
        {
            // Opening clears any earlier pick and submit error, but the loaded accounts and current
            // account are kept; a failed load (no accounts) keeps its error.
            selected = null;
            if (accounts != null) res = null;
            visible = true;
            StateHasChanged ();
        }

        /// <summary>
        /// Only hides the popup; the loaded data and selection are kept.
        /// </summary>
        public async Task Close ()
        {
            visible = false;
            StateHasChanged ();
        }

        /// <summary>
        /// Opens the PIN step only when something is selected.
        /// </summary>
        private async Task changeAccount ()
        {
            if (selected == null)
                return;
            await dlgChangeSourceManPin.Open ();
        }

        /// <summary>
        /// Uses task and selected as left by loading and clicking, and sends the change to the
        /// source or destination method according to isOutType.
        /// </summary>
        private async Task<Result> ChangeSourceManPinSubmit (string pin)
        {
            Result<TransferTask> resp;
            if (isOutType)
                resp = await repository.TaskChangeManagedSource (task.ID, selected.ID, pin);
            else
                resp = await repository.TaskChangeManagedDest (task.ID, selected.ID, pin);
            // Storing the response lets a rejected PIN or failed change show in the popup's alert.
            res = new Result<object> (resp);
            // The popup closes only on success; on failure it stays open with the error shown.
            if (resp.Code == 0)
                await Close ();
            // InvokeAsync runs StateHasChanged on the component's dispatcher after the awaited
            // calls.
            await InvokeAsync (StateHasChanged);
            return resp;
        }

        /// <summary>
        /// Used in the shown code only to turn account Free amounts into display sums.
        /// </summary>
        [Inject]
        LocalStorage storage { get; set; }
        /// <summary>
        /// Source of the candidate lists and of both change calls.
        /// </summary>
        [Inject]
        IManagerRepository repository { get; set; }
    }
}
