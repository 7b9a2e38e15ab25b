// Stand-in for DevExpress Blazor (a commercial component library not served here): a multi-line
// text editor, drawn as a textarea.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace DevExpress.Blazor
{
    /// <summary>
    /// A &lt;textarea class="form-control"&gt; of Rows lines showing Text; a change (on leaving
    /// the box) raises TextChanged with the new text.
    /// </summary>
    public class DxMemo : DxTextEditorBase
    {
        /// <summary>Visible lines.</summary>
        [Parameter]
        public int Rows { get; set; } = 2;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "textarea");
            builder.AddAttribute(1, "class", "form-control");
            builder.AddAttribute(2, "rows", Rows);
            builder.AddAttribute(3, "value", Text ?? "");
            builder.AddAttribute(4, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onChange));
            builder.CloseElement();
        }
    }
}
