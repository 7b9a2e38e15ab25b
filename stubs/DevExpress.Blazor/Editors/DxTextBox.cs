// Stand-in for DevExpress Blazor (a commercial component library not served here): a one-line text
// editor, drawn as an input.
using System.Linq.Expressions;
using DevExpress.Blazor.Internal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace DevExpress.Blazor
{
    /// <summary>
    /// An &lt;input type="text" class="form-control"&gt; showing Text; a change (on leaving the
    /// box or Enter) raises TextChanged with the new text.
    /// </summary>
    public class DxTextBox : ComponentBase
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

        /// <summary>CSS classes added to the input.</summary>
        [Parameter]
        public string CssClass { get; set; }

        private async Task onChange(ChangeEventArgs e)
        {
            Text = e.Value as string ?? "";
            await TextChanged.InvokeAsync(Text);
            FieldValues.NotifyFieldChanged(EditContext, TextExpression);
        }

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
