// Stand-in for DevExpress Blazor (a commercial component library not served here): a one-line text
// editor, drawn as an input.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace DevExpress.Blazor
{
    /// <summary>
    /// An &lt;input type="text" class="form-control"&gt; showing Text; a change (on leaving the
    /// box or Enter) raises TextChanged with the new text.
    /// </summary>
    public class DxTextBox : DxTextEditorBase
    {
        /// <summary>CSS classes added to the input.</summary>
        [Parameter]
        public string CssClass { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "type", "text");
            builder.AddAttribute(2, "class", string.IsNullOrWhiteSpace(CssClass) ? "form-control" : "form-control " + CssClass);
            builder.AddAttribute(3, "value", Text ?? "");
            builder.AddAttribute(4, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onChange));
            builder.CloseElement();
        }
    }
}
