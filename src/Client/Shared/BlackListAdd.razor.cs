/*
 * Shows a popup with two tabs for one exchange, whose number comes from id. The first tab takes a
 * reason text and sends a blacklist record through the repository, and the second lists imported
 * blacklist notes, which load only when that tab is selected. Callers call Open, which makes the
 * popup visible, redraws so the tabs reference is captured, and then selects a tab. Selecting the
 * notes tab reaches loadBlackNotes through OnTabSelect. The textarea binding and toBlacklist share
 * record, and answer holds the last add result, which the error message shows.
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

namespace manager.client.Shared
{
    public class BlackListAdd : ComponentBase
    {
        /// <summary>
        /// Created once in OnInitialized. The textarea writes Description into it, and toBlacklist
        /// sends it unchanged, so typed text survives Cancel and reopening.
        /// </summary>
        private BlackListExchange record;
        /// <summary>
        /// Null until the first submit. It is handed to ErrorResultMessage so a failed add shows on
        /// the add page.
        /// </summary>
        private Result<List<BlackList>> answer;

        /// <summary>
        /// Filled by the reference capture in renderTabs, so it stays null until the popup body has
        /// rendered at least once.
        /// </summary>
        private TabsNode tabs;
        /// <summary>
        /// Null means not loaded yet, and renderNotesPage then shows a spinner. It stays null if
        /// the load returns a non-zero code.
        /// </summary>
        private List<OuterBlackList> notes = null;

        /// <summary>
        /// Parsed with int.Parse in OnInitialized and loadBlackNotes, so a non-numeric value throws
        /// FormatException.
        /// </summary>
        [Parameter] public string id { get; set; }
        [Inject] private IManagerRepository repository { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The popup context is ignored, and the body always renders the tabs.
            RenderFragment<IPopupElementInfo> body = popupContext => renderTabs;

            builder.OpenComponent<DxPopup>(0);
            builder.AddComponentParameter(1, "HeaderText", "Добавление в черный список");
            builder.AddComponentParameter(2, "CssClass", "big-popup h-85");
            builder.AddComponentParameter(3, "Visible", visible);
            // Keeps the field in step when the popup reports its own visibility change, so a later
            // Open or Close starts from the real state.
            builder.AddComponentParameter(4, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { visible = value; }));
            builder.AddAttribute(5, "BodyContentTemplate", body);
            builder.CloseComponent();
        }

        private void renderTabs(RenderTreeBuilder builder)
        {
            RenderFragment pages = renderTabPages;

            builder.OpenComponent<TabsNode>(6);
            builder.AddComponentParameter(7, "ID", "blacklistTabs");
            builder.AddComponentParameter(8, "Class", "");
            // This is a plain Func, not an EventCallback, so invoking it does not redraw this
            // component by itself, which is why OnTabSelect calls StateHasChanged.
            builder.AddComponentParameter(9, "AfterSelect", new Func<ITabNode, Task>(OnTabSelect));
            builder.AddAttribute(10, "ChildContent", pages);
            builder.AddComponentReferenceCapture(74, value => tabs = (TabsNode)value);
            builder.CloseComponent();
        }

        private void renderTabPages(RenderTreeBuilder builder)
        {
            RenderFragment addPage = renderAddPage;
            RenderFragment notesPage = renderNotesPage;

            builder.OpenComponent<TabNode>(11);
            // These titles must match the strings that Open and OnTabSelect compare against
            // exactly, or selection and loading silently do nothing.
            builder.AddComponentParameter(12, "Title", "Добавить запись");
            builder.AddComponentParameter(13, "Class", "flex-column");
            builder.AddAttribute(14, "ChildContent", addPage);
            builder.CloseComponent();
            builder.AddMarkupContent(40, "\n            ");
            builder.OpenComponent<TabNode>(41);
            builder.AddComponentParameter(42, "Title", "Импортированные записи");
            builder.AddComponentParameter(43, "Class", "");
            builder.AddAttribute(44, "ChildContent", notesPage);
            builder.CloseComponent();
        }

        private void renderAddPage(RenderTreeBuilder builder)
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "input-group mb-3 no-gutters");
            builder.OpenElement(17, "textarea");
            builder.AddAttribute(18, "rows", "4");
            builder.AddAttribute(19, "class", "form-control");
            builder.AddAttribute(20, "placeholder", "Причина");
            builder.AddAttribute(21, "aria-label", "");
            // The value is shown one way, and the onchange binder writes the edit back into
            // record.Description. SetUpdatesAttributeName marks value as changed by the element so
            // the renderer keeps the textarea in sync.
            builder.AddAttribute(22, "value", BindConverter.FormatValue(record.Description));
            builder.AddAttribute(23, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => { record.Description = value; }, record.Description));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(24, "\n                ");

            builder.OpenElement(25, "div");
            builder.OpenElement(26, "button");
            builder.AddAttribute(27, "type", "button");
            builder.AddAttribute(28, "class", "btn btn-secondary");
            // Cancel only hides the popup. Nothing is sent, and record is not reset.
            builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddMarkupContent(30, "Отмена");
            builder.CloseElement();
            builder.AddMarkupContent(31, "\n                    ");
            builder.OpenElement(32, "button");
            builder.AddAttribute(33, "class", "btn btn-primary");
            builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, toBlacklist));
            builder.AddMarkupContent(35, "Добавить");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(36, "\n                ");

            builder.OpenComponent<ErrorResultMessage>(37);
            builder.AddComponentParameter(38, "Response", answer);
            builder.AddComponentParameter(39, "Css", "mb-3");
            builder.CloseComponent();
        }

        private void renderNotesPage(RenderTreeBuilder builder)
        {
            // Until notes arrive, a spinner replaces the list. An empty list renders an empty ul.
            if (notes == null)
            {
                builder.OpenComponent<Loading>(45);
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(46, "ul");
            builder.AddAttribute(47, "class", "list-group list-group-flush col-sm");
            builder.AddAttribute(48, "style", "height:500px");
            foreach (var note in notes)
            {
                builder.OpenElement(49, "li");
                builder.AddAttribute(50, "class", "list-group-item d-flex flex-column lh-condensed");

                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "class", "d-flex justify-content-between");
                builder.OpenElement(53, "strong");
                builder.AddContent(54, XDateTime.View(note.Stamp, null));
                builder.CloseElement();
                builder.AddMarkupContent(55, "\n                                    ");
                builder.OpenElement(56, "strong");
                builder.AddContent(57, note.Author);
                builder.CloseElement();
                builder.AddMarkupContent(58, "\n                                    ");
                builder.OpenElement(59, "input");
                builder.AddAttribute(60, "type", "checkbox");
                // Active and Approved are shown as disabled checkboxes, so they can be read but
                // not changed here.
                builder.AddAttribute(61, "checked", note.Active);
                builder.AddAttribute(62, "disabled");
                builder.CloseElement();
                builder.AddMarkupContent(63, "\n                                    ");
                builder.OpenElement(64, "input");
                builder.AddAttribute(65, "type", "checkbox");
                builder.AddAttribute(66, "checked", note.Approved);
                builder.AddAttribute(67, "disabled");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(68, "\n                                ");

                builder.OpenElement(69, "div");
                builder.AddContent(70, note.Note);
                builder.CloseElement();
                builder.AddMarkupContent(71, "\n                                ");
                builder.OpenElement(72, "pre");
                builder.AddContent(73, note.Content);
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            // Must run before the first render, because renderAddPage reads record.Description.
            record = new BlackListExchange() { ExchangeID = int.Parse(id) };
        }

        private async Task toBlacklist()
        {
            // The result is kept in the field so ErrorResultMessage can show it. Only code 0
            // closes the popup, and on any other code it stays open with the error.
            answer = await repository.BlackListAdd(record);
            if (answer.Code == 0)
                await Close();
        }

        private async Task loadBlackNotes()
        {
            // This local answer shadows the field, so loading notes never replaces the add page's
            // error message.
            var answer = await repository.GetExchangeBlackNotes(int.Parse(id));
            if (answer.Code == 0)
                notes = answer.Value;
        }

        private bool visible = false;
        public async Task Open(string action = "add")
        {
            visible = true;
            // Drawing the popup first captures the tabs reference, so the first Open can select a
            // tab too (the caller's redraw does not redraw this component).
            await InvokeAsync(() => StateHasChanged());
            // If the body still has not rendered, Open returns with the popup visible but no tab
            // selected.
            if (tabs is null)
                return;

            // Only "list" selects the notes tab. Any other value, including the default "add",
            // selects the add tab.
            if (action == "list")
                await tabs.Select("Импортированные записи");
            else
                await tabs.Select("Добавить запись");

            // Redraws again so the newly selected tab shows.
            await InvokeAsync(() => StateHasChanged());
        }
        public async Task Close()
        {
            visible = false;
            await InvokeAsync(() => StateHasChanged());
        }

        private async Task OnTabSelect(manager.client.Templates.ITabNode tab)
        {
            // A null tab becomes an empty title, which matches no case. Each time the notes tab is
            // selected the notes are reloaded, and then the component redraws to replace the
            // spinner.
            switch (tab?.GetTitle() ?? "")
            {
                case "Импортированные записи":
                    await loadBlackNotes();
                    StateHasChanged();
                    break;
            }
        }
    }
}
