// Stand-in for DevExpress Blazor (a commercial component library not served here): a number
// editor, drawn as a number input.
using System.Globalization;
using System.Linq.Expressions;
using DevExpress.Blazor.Internal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace DevExpress.Blazor
{
    /// <summary>
    /// An &lt;input type="number" class="form-control"&gt; showing Value (T is a number type or
    /// its nullable). A change parses the text with the invariant culture and raises ValueChanged;
    /// an empty box gives null (or 0), text that is no number of type T leaves the value as it
    /// was. ReadOnly makes the input read-only.
    /// </summary>
    public class DxSpinEdit<T> : ComponentBase
    {
        [CascadingParameter]
        private EditContext EditContext { get; set; }

        /// <summary>The number.</summary>
        [Parameter]
        public T Value { get; set; }

        /// <summary>Raised with the typed number.</summary>
        [Parameter]
        public EventCallback<T> ValueChanged { get; set; }

        /// <summary>The bound field, told to an enclosing form's EditContext on a change.</summary>
        [Parameter]
        public Expression<Func<T>> ValueExpression { get; set; }

        /// <summary>Shows the number without letting it be changed.</summary>
        [Parameter]
        public bool ReadOnly { get; set; }

        private static string format(T value)
        {
            return value is IFormattable formattable ? formattable.ToString(null, CultureInfo.InvariantCulture) : value?.ToString() ?? "";
        }

        private static bool tryParse(string text, out T value)
        {
            value = default;
            text = text?.Trim() ?? "";
            if (text.Length == 0)
            {
                return true;
            }
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            object number;
            if (type == typeof(double) || type == typeof(float))
            {
                if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d))
                {
                    return false;
                }
                number = d;
            }
            else
            {
                if (!decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var m))
                {
                    return false;
                }
                if (type != typeof(decimal) && m != decimal.Truncate(m))
                {
                    return false;
                }
                number = m;
            }
            if (!FieldValues.TryConvertTo(number, typeof(T), out var converted))
            {
                return false;
            }
            value = (T)converted;
            return true;
        }

        private async Task onChange(ChangeEventArgs e)
        {
            if (!tryParse(e.Value as string, out var value))
            {
                // Not a number of this type: the box shows the old value again.
                StateHasChanged();
                return;
            }
            Value = value;
            await ValueChanged.InvokeAsync(value);
            FieldValues.NotifyFieldChanged(EditContext, ValueExpression);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "type", "number");
            builder.AddAttribute(2, "step", "any");
            builder.AddAttribute(3, "class", "form-control");
            builder.AddAttribute(4, "value", format(Value));
            builder.AddAttribute(5, "readonly", ReadOnly);
            builder.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onChange));
            builder.CloseElement();
        }
    }
}
