// Stand-in for DevExpress Blazor (a commercial component library not served here): a modal popup,
// drawn as a Bootstrap modal.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace DevExpress.Blazor
{
    /// <summary>
    /// A modal window, drawn only while Visible: a &lt;div class="modal d-block"&gt; holding a
    /// dialog with a header (HeaderContentTemplate, else HeaderText and a close button), a body
    /// (BodyContentTemplate) and, with ShowFooter, a footer (FooterContentTemplate). The close
    /// button, a click on the backdrop outside the dialog and Escape hide it and raise
    /// VisibleChanged(false).
    /// </summary>
    public class DxPopup : ComponentBase
    {
        private bool visible;
        private bool lastVisibleParameter;
        private bool focusPending;
        private ElementReference backdrop;
        private readonly PopupElementInfo info = new PopupElementInfo();

        /// <summary>Shows the popup.</summary>
        [Parameter]
        public bool Visible { get; set; }

        /// <summary>Raised with false when the popup closes itself.</summary>
        [Parameter]
        public EventCallback<bool> VisibleChanged { get; set; }

        /// <summary>Title shown in the header when there is no HeaderContentTemplate.</summary>
        [Parameter]
        public string HeaderText { get; set; }

        /// <summary>Draws the header in place of HeaderText and the close button.</summary>
        [Parameter]
        public RenderFragment<IPopupElementInfo> HeaderContentTemplate { get; set; }

        /// <summary>Draws the body.</summary>
        [Parameter]
        public RenderFragment<IPopupElementInfo> BodyContentTemplate { get; set; }

        /// <summary>Draws the footer, shown with ShowFooter.</summary>
        [Parameter]
        public RenderFragment<IPopupElementInfo> FooterContentTemplate { get; set; }

        /// <summary>Shows the header (true by default).</summary>
        [Parameter]
        public bool ShowHeader { get; set; } = true;

        /// <summary>Shows the footer (false by default).</summary>
        [Parameter]
        public bool ShowFooter { get; set; }

        /// <summary>Lets a long body scroll inside the dialog.</summary>
        [Parameter]
        public bool Scrollable { get; set; }

        /// <summary>CSS classes added to the dialog (sizes such as "big-popup").</summary>
        [Parameter]
        public string CssClass { get; set; }

        protected override void OnParametersSet()
        {
            if (Visible != lastVisibleParameter)
            {
                lastVisibleParameter = Visible;
                visible = Visible;
                focusPending = visible;
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The backdrop takes the focus when the popup opens, so that Escape reaches it.
            if (focusPending && visible)
            {
                focusPending = false;
                await backdrop.FocusAsync();
            }
        }

        private async Task keyDown(KeyboardEventArgs args)
        {
            if (args.Key == "Escape")
            {
                await close();
            }
        }

        private async Task close()
        {
            visible = false;
            await VisibleChanged.InvokeAsync(false);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!visible)
            {
                return;
            }
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "modal d-block");
            builder.AddAttribute(2, "tabindex", "-1");
            builder.AddAttribute(3, "role", "dialog");
            builder.AddAttribute(4, "style", "background-color: rgba(0, 0, 0, 0.5)");
            builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, close));
            builder.AddAttribute(51, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, keyDown));
            builder.AddElementReferenceCapture(52, value => backdrop = value);

            builder.OpenElement(5, "div");
            var dialogClass = "modal-dialog modal-dialog-centered";
            if (Scrollable)
            {
                dialogClass += " modal-dialog-scrollable";
            }
            if (!string.IsNullOrWhiteSpace(CssClass))
            {
                dialogClass += " " + CssClass;
            }
            builder.AddAttribute(6, "class", dialogClass);
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "modal-content");
            // A click inside the dialog does not reach the backdrop.
            builder.AddEventStopPropagationAttribute(9, "onclick", true);

            if (ShowHeader)
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "modal-header");
                if (HeaderContentTemplate != null)
                {
                    builder.AddContent(12, HeaderContentTemplate(info));
                }
                else
                {
                    builder.OpenElement(13, "h5");
                    builder.AddAttribute(14, "class", "modal-title");
                    builder.AddContent(15, HeaderText);
                    builder.CloseElement();
                    builder.OpenElement(16, "button");
                    builder.AddAttribute(17, "type", "button");
                    builder.AddAttribute(18, "class", "btn-close");
                    builder.AddAttribute(19, "aria-label", "Close");
                    builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, close));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "modal-body");
            if (BodyContentTemplate != null)
            {
                builder.AddContent(32, BodyContentTemplate(info));
            }
            builder.CloseElement();

            if (ShowFooter && FooterContentTemplate != null)
            {
                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "modal-footer");
                builder.AddContent(42, FooterContentTemplate(info));
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        private class PopupElementInfo : IPopupElementInfo
        {
        }
    }
}
