// Stand-in for DevExpress Blazor (a commercial component library not served here): a check box.
using System.Linq.Expressions;
using DevExpress.Blazor.Internal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace DevExpress.Blazor
{
    /// <summary>
    /// An &lt;input type="checkbox"&gt; showing Checked (T is bool or bool?; null shows unchecked);
    /// a click raises CheckedChanged with the new state. Enabled false disables it.
    /// </summary>
    public class DxCheckBox<T> : ComponentBase
    {
        [CascadingParameter]
        private EditContext EditContext { get; set; }

        /// <summary>The state.</summary>
        [Parameter]
        public T Checked { get; set; }

        /// <summary>Raised with the state a click set.</summary>
        [Parameter]
        public EventCallback<T> CheckedChanged { get; set; }

        /// <summary>The bound field, told to an enclosing form's EditContext on a change.</summary>
        [Parameter]
        public Expression<Func<T>> CheckedExpression { get; set; }

        /// <summary>False disables the box.</summary>
        [Parameter]
        public bool Enabled { get; set; } = true;

        /// <summary>CSS classes added to the box's div.</summary>
        [Parameter]
        public string CssClass { get; set; }

        private async Task onChange(ChangeEventArgs e)
        {
            var state = e.Value is bool b ? b : string.Equals(e.Value as string, "true", StringComparison.OrdinalIgnoreCase);
            Checked = (T)FieldValues.ConvertTo(state, typeof(T));
            await CheckedChanged.InvokeAsync(Checked);
            FieldValues.NotifyFieldChanged(EditContext, CheckedExpression);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", string.IsNullOrWhiteSpace(CssClass) ? "form-check" : "form-check " + CssClass);
            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "type", "checkbox");
            builder.AddAttribute(4, "class", "form-check-input");
            builder.AddAttribute(5, "checked", Checked is bool value && value);
            builder.AddAttribute(6, "disabled", !Enabled);
            builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onChange));
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
