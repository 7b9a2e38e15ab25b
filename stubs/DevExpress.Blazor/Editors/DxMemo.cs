// Stand-in for DevExpress Blazor (a commercial component library not served here): a multi-line
// text editor, drawn as a textarea.
using System.Linq.Expressions;
using DevExpress.Blazor.Internal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace DevExpress.Blazor
{
    /// <summary>
    /// A &lt;textarea class="form-control"&gt; of Rows lines showing Text; a change (on leaving
    /// the box) raises TextChanged with the new text.
    /// </summary>
    public class DxMemo : ComponentBase
    {
        [CascadingParameter]
        private EditContext EditContext { get; set; }

        /// <summary>The text.</summary>
        [Parameter]
        public string Text { get; set; }

        /// <summary>Raised with the typed text.</summary>
        [Parameter]
        public EventCallback<string> TextChanged { get; set; }

        /// <summary>The bound field, told to an enclosing form's EditContext on a change.</summary>
        [Parameter]
        public Expression<Func<string>> TextExpression { get; set; }

        /// <summary>Visible lines.</summary>
        [Parameter]
        public int Rows { get; set; } = 2;

        private async Task onChange(ChangeEventArgs e)
        {
            Text = e.Value as string ?? "";
            await TextChanged.InvokeAsync(Text);
            FieldValues.NotifyFieldChanged(EditContext, TextExpression);
        }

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
