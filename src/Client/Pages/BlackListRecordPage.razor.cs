/*
 * A Blazor page that shows, edits, saves and deletes one blacklist record. It opens with an id in
 * the route, or without one to start a new record. OnInitializedAsync loads the record through the
 * injected repository, or creates an empty one, and the page shows a loading indicator until
 * record is set. The four string properties convert the text inputs to and from the record's
 * nullable integer ids. save and delete both write the shared answer field, which the page column
 * and the delete popup pass to ErrorResultMessage. The render tree is built by hand with fixed
 * sequence numbers.
 */
using System;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using Newtonsoft.Json;

using shared;
using System.Threading.Tasks;
using templates;

namespace manager.client.Pages
{
    [Route("/blacklistrecord")]
    [Route("/blacklistrecord/{id}")]
    public class BlackListRecordPage : ComponentBase
    {
        /// <summary>
        /// Route parameter kept as raw text; it is null or empty on the plain /blacklistrecord
        /// route, which selects creating a new record.
        /// </summary>
        [Parameter]
        public string id { get; set; }
        [Inject]
        private NavigationManager UriHelper { get; set; }
        [Inject]
        private IManagerRepository repository { get; set; }
        /// <summary>
        /// Stays null until loading succeeds; if loading fails, the page keeps showing the loading
        /// component and the setters ignore input.
        /// </summary>
        private BlackList record { get; set; }
        /// <summary>
        /// Null means there is nothing to report; exceptions in save or delete are turned into a
        /// result with Code -1 and the exception message.
        /// </summary>
        private Result<BlackList> answer { get; set; }
        /// <summary>
        /// Клиент
        /// </summary>
        private string clientId
        {
            get
            {
                // When ClientID has no value, the nullable ToString gives an empty string, so the
                // input shows blank rather than "0".
                return record?.ClientID.ToString();
            }
            set
            {
                // Input is dropped while no record is loaded.
                if (record != null)
                {
                    // Any text int.TryParse rejects clears the id instead of keeping the old one:
                    // "42" gives 42, while "", "4a" or an out-of-range "99999999999" all give
                    // null.
                    if (int.TryParse(value, out int n))
                    {
                        record.ClientID = n;
                    }
                    else
                    {
                        record.ClientID = null;
                    }
                }
            }
        }
        /// <summary>
        /// Счет по которому выплачиваем
        /// </summary>
        private string accountId
        {
            get
            {
                // Same text-to-id conversion as clientId, applied to AccountID.
                return record?.AccountID.ToString();
            }
            set
            {
                if (record != null)
                {
                    if (int.TryParse(value, out int n))
                    {
                        record.AccountID = n;
                    }
                    else
                    {
                        record.AccountID = null;
                    }
                }
            }
        }
        /// <summary>
        /// Счет источник выплаты
        /// </summary>
        private string sourceAccountId
        {
            get
            {
                // Same conversion, applied to SourceAccountID.
                return record?.SourceAccountID.ToString();
            }
            set
            {
                if (record != null)
                {
                    if (int.TryParse(value, out int n))
                    {
                        record.SourceAccountID = n;
                    }
                    else
                    {
                        record.SourceAccountID = null;
                    }
                }
            }
        }
        /// <summary>
        /// Счет по обменнику
        /// </summary>
        private string exchangeId
        {
            get
            {
                // Same conversion, applied to ExchangeID.
                return record?.ExchangeID.ToString();
            }
            set
            {
                if (record != null)
                {
                    if (int.TryParse(value, out int n))
                    {
                        record.ExchangeID = n;
                    }
                    else
                    {
                        record.ExchangeID = null;
                    }
                }
            }
        }

        protected async override Task OnInitializedAsync()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(id))
                {
                    record = new BlackList();
                }
                else
                {
                    // int.Parse throws for an id such as "abc". The catch below then logs the
                    // error and record stays null. A non-zero Code also leaves record null.
                    Result<BlackList> r = await repository.GetBlackListRecord(int.Parse(id));
                    if (r.Code == 0)
                    {
                        record = r.Value;
                    }
                }
                StateHasChanged();
            }
            catch (Exception e)
            {
                // The error goes only to the browser console; the user keeps seeing the loading
                // indicator.
                Console.WriteLine("Load blacklist error " + JsonConvert.SerializeObject(e));
            }
        }

        private async Task save()
        {
            // Clearing answer first removes the previous message while the request is pending,
            // because Blazor re-renders when the handler first awaits.
            answer = null;
            try
            {
                // Дополнительные записи обнуляем
                record.Account = null;
                record.SourceAccount = null;
                record.Client = null;
                record.Exchange = null;
                record.Manager = null;
                // Because the linked objects were cleared, the labels beside the id fields stay
                // blank until a successful save returns a record. If record is null, the resulting
                // exception becomes a Code -1 answer.
                answer = await repository.BlackListSave(record);
                if (answer.Code == 0)
                {
                    // The server's copy replaces the local one, bringing back the linked objects
                    // and, for a new record, its assigned ID.
                    record = answer.Value;
                }
            }
            catch (Exception e)
            {
                answer = new Result<BlackList>() { Code = -1, Description = e.Message };
            }
        }

        /// <summary>
        /// Only deleteOpen sets this to true. A successful delete or the popup's own VisibleChanged
        /// callback sets it to false.
        /// </summary>
        bool deletePopupVisible;
        private void deleteOpen()
        { 
            // The popup is not opened while the record is still loading or failed to load, so
            // delete never runs with a null record.
            if(null == record)
            {
                return;
            }
            deletePopupVisible = true;
            StateHasChanged();
        }

        private async Task delete()
        {
            answer = null;
            try
            {
                answer = await repository.BlackListDelete(record.ID);
                // On failure the popup stays open, and its body shows the error from answer.
                if (answer.Code == 0) 
                {
                    deletePopupVisible = false;
                    // Navigation to the list goes through the repository rather than the injected
                    // NavigationManager.
                    repository.Go("blacklist");
                }
            }
            catch (Exception e)
            {
                answer = new Result<BlackList>() { Code = -1, Description = e.Message };
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers must stay constant for each source position so Blazor's diff can
            // match elements between renders. The helpers take a start number and add offsets:
            // BuildLinkedField at 22 uses 22 to 35, so the next markup starts at 36.
            builder.OpenComponent<Templates.PageTemplate>(0);
            builder.AddComponentParameter(1, "TitleText", "Запись черного списка");
            builder.AddAttribute(2, "Actions", (RenderFragment)BuildActions);
            builder.AddAttribute(12, "Content", (RenderFragment)BuildContent);
            builder.CloseComponent();
            builder.AddMarkupContent(115, "\n\n");

            builder.OpenComponent<DevExpress.Blazor.DxPopup>(116);
            builder.AddComponentParameter(117, "HeaderText", "Удаление записи");
            builder.AddComponentParameter(118, "CssClass", "big-popup h-85");
            builder.AddComponentParameter(119, "ShowFooter", true);
            // Visible is read on every render, so changing deletePopupVisible and re-rendering
            // opens or closes the popup.
            builder.AddComponentParameter(120, "Visible", deletePopupVisible);
            // This keeps deletePopupVisible in step when the popup is closed from its own header or
            // by clicking outside it.
            builder.AddComponentParameter(121, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => deletePopupVisible = value));
            // The popup context is ignored; body and footer depend only on record and answer.
            builder.AddAttribute(122, "BodyContentTemplate", (RenderFragment<DevExpress.Blazor.IPopupElementInfo>)(popupContext => BuildDeleteBody));
            builder.AddAttribute(129, "FooterContentTemplate", (RenderFragment<DevExpress.Blazor.IPopupElementInfo>)(popupContext => BuildDeleteFooter));
            builder.CloseComponent();
        }

        private void BuildActions(RenderTreeBuilder builder)
        {
            builder.OpenElement(3, "button");
            builder.AddAttribute(4, "class", "btn btn-primary");
            // Save is shown even while loading; with a null record, save reports the failure
            // through answer.
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, save));
            builder.AddMarkupContent(6, "Сохранить");
            builder.CloseElement();
            builder.AddMarkupContent(7, "\n");
            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "class", "btn btn-danger");
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, deleteOpen));
            builder.AddMarkupContent(11, "Удалить");
            builder.CloseElement();
        }

        private void BuildContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "row");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "col-sm-6");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "card");
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "card-body");
            if (record == null)
            {
                builder.OpenComponent<Shared.Loading>(21);
                builder.CloseComponent();
            }
            else
            {
                // Each setter lambda goes through the string property, so the int.TryParse
                // conversion applies. The last argument is the label from the linked object, and
                // it is empty when that object is null.
                BuildLinkedField(builder, 22, "Клиент", clientId, value => clientId = value, record.Client?.Name);
                builder.AddMarkupContent(36, "\n");
                BuildLinkedField(builder, 37, "Счет плательщик", sourceAccountId, value => sourceAccountId = value, record.SourceAccount?.Record);
                builder.AddMarkupContent(51, "\n");
                BuildLinkedField(builder, 52, "Счет", accountId, value => accountId = value, record.Account?.Record);
                builder.AddMarkupContent(66, "\n");
                BuildLinkedField(builder, 67, "Обмен", exchangeId, value => exchangeId = value, record.Exchange?.PublicID);
                builder.AddMarkupContent(81, "\n");
                // IP address and contact are plain strings, so they bind straight to the record
                // without conversion.
                BuildTextField(builder, 82, "IP адрес", record.IPAddr, value => record.IPAddr = value);
                builder.AddMarkupContent(90, "\n");
                BuildTextField(builder, 91, "Контакт", record.Contact, value => record.Contact = value);
                builder.AddMarkupContent(99, "\n");

                builder.OpenElement(100, "div");
                builder.AddAttribute(101, "class", "input-group mb-3 no-gutters");
                builder.OpenElement(102, "textarea");
                builder.AddAttribute(103, "rows", "4");
                builder.AddAttribute(104, "class", "form-control");
                builder.AddAttribute(105, "placeholder", "Причина");
                builder.AddAttribute(106, "aria-label", "");
                builder.AddAttribute(107, "value", BindConverter.FormatValue(record.Description));
                // An onchange binding updates Description only when the textarea commits,
                // typically on losing focus, not on every keystroke.
                builder.AddAttribute(108, "onchange", EventCallback.Factory.CreateBinder(this, value => record.Description = value, record.Description));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
            }
            // These close card-body, card and the left column, in reverse order of opening.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(109, "\n");
            builder.OpenElement(110, "div");
            builder.AddAttribute(111, "class", "col-sm-6");
            builder.OpenComponent<Shared.ErrorResultMessage>(112);
            // The same answer appears here and in the delete popup, so a failed delete shows in
            // both places.
            builder.AddComponentParameter(113, "Response", answer);
            builder.AddComponentParameter(114, "Css", "mb-3");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Uses sequence numbers from sequence to sequence+13, so each caller must leave fourteen
        /// numbers free before the next fixed number.
        /// </summary>
        private void BuildLinkedField(RenderTreeBuilder builder, int sequence, string label, string value, Action<string> setter, object linked)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", "input-group mb-3 no-gutters");
            builder.AddMarkupContent(sequence + 2, LabelMarkup(label));
            builder.OpenElement(sequence + 3, "input");
            builder.AddAttribute(sequence + 4, "type", "text");
            builder.AddAttribute(sequence + 5, "class", "form-control");
            builder.AddAttribute(sequence + 6, "value", BindConverter.FormatValue(value));
            // The binder is given the current value and writes committed text through setter; the
            // page re-renders after the event.
            builder.AddAttribute(sequence + 7, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(sequence + 8, "\n");
            builder.OpenElement(sequence + 9, "div");
            builder.AddAttribute(sequence + 10, "class", "input-group-append col-sm");
            builder.OpenElement(sequence + 11, "span");
            builder.AddAttribute(sequence + 12, "class", "input-group-text col-sm justify-content-end");
            // AddContent with an object renders its text, and a null value renders nothing.
            builder.AddContent(sequence + 13, linked);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Uses sequence to sequence+7; the callers at 82 and 91 leave exactly that room.
        /// </summary>
        private void BuildTextField(RenderTreeBuilder builder, int sequence, string label, string value, Action<string> setter)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", "input-group mb-3 no-gutters");
            builder.AddMarkupContent(sequence + 2, LabelMarkup(label));
            builder.OpenElement(sequence + 3, "input");
            builder.AddAttribute(sequence + 4, "type", "text");
            builder.AddAttribute(sequence + 5, "class", "form-control");
            builder.AddAttribute(sequence + 6, "value", BindConverter.FormatValue(value));
            builder.AddAttribute(sequence + 7, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
        }

        private static string LabelMarkup(string label)
        {
            // The label is concatenated into raw markup as is, so callers pass fixed literal text.
            return "<div class=\"input-group-prepend col-sm\"><span class=\"input-group-text col-sm\">" + label + "</span></div>\n";
        }

        private void BuildDeleteBody(RenderTreeBuilder builder)
        {
            // The ID line is omitted when no record is loaded, but the result message still
            // renders.
            if (record != null)
            {
                builder.OpenElement(123, "p");
                builder.AddMarkupContent(124, "Удалить запись черного списка: ");
                builder.AddContent(125, record.ID);
                builder.CloseElement();
            }
            builder.OpenComponent<Shared.ErrorResultMessage>(126);
            builder.AddComponentParameter(127, "Response", answer);
            builder.AddComponentParameter(128, "Css", "mb-3");
            builder.CloseComponent();
        }

        private void BuildDeleteFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(130, "button");
            builder.AddAttribute(131, "class", "btn btn-danger");
            // Runs delete, which either navigates away or leaves the popup open with the error.
            builder.AddAttribute(132, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, delete));
            builder.AddMarkupContent(133, "Удалить");
            builder.CloseElement();
        }
    }
}
