// Stand-in for DevExpress Blazor (a commercial component library not served here): a date
// editor, drawn as a date or date-and-time input.
using System.Globalization;
using System.Linq.Expressions;
using DevExpress.Blazor.Internal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace DevExpress.Blazor
{
    /// <summary>
    /// An &lt;input class="form-control"&gt; showing Date (T is DateTime or DateTime?): of type
    /// datetime-local when DisplayFormat or EditFormat shows a time, else of type date. A change
    /// raises DateChanged with the picked value (an emptied box gives null, or
    /// DateTime.MinValue); the value keeps the DateTimeKind of the old one. NullText is the
    /// placeholder; the value in DisplayFormat is the input's tooltip.
    /// </summary>
    public class DxDateEdit<T> : ComponentBase
    {
        private const string DateTimeLocal = "yyyy-MM-ddTHH:mm:ss";
        private const string DateOnly = "yyyy-MM-dd";

        [CascadingParameter]
        private EditContext EditContext { get; set; }

        /// <summary>The date.</summary>
        [Parameter]
        public T Date { get; set; }

        /// <summary>Raised with the picked date.</summary>
        [Parameter]
        public EventCallback<T> DateChanged { get; set; }

        /// <summary>The bound field, told to an enclosing form's EditContext on a change.</summary>
        [Parameter]
        public Expression<Func<T>> DateExpression { get; set; }

        /// <summary>Placeholder while there is no date.</summary>
        [Parameter]
        public string NullText { get; set; }

        /// <summary>.NET format of the date as shown (the tooltip); with a time part the input picks a time too.</summary>
        [Parameter]
        public string DisplayFormat { get; set; }

        /// <summary>.NET format of the date while edited; with a time part the input picks a time too.</summary>
        [Parameter]
        public string EditFormat { get; set; }

        /// <summary>CSS classes added to the input.</summary>
        [Parameter]
        public string CssClass { get; set; }

        private static DateTime? toDateTime(T value)
        {
            return value is DateTime date ? date : null;
        }

        /// <summary>True when a .NET date format shows a time of day.</summary>
        private static bool hasTime(string format)
        {
            if (string.IsNullOrEmpty(format))
            {
                return false;
            }
            if (format.Length == 1)
            {
                // Standard formats: only d and D are dates without a time.
                return format != "d" && format != "D" && format != "m" && format != "M" && format != "y" && format != "Y";
            }
            return format.IndexOfAny(new[] { 'H', 'h', 'm', 's', 'f', 't' }) >= 0;
        }

        private bool withTime => hasTime(EditFormat) || hasTime(DisplayFormat);

        private async Task onChange(ChangeEventArgs e)
        {
            var text = (e.Value as string)?.Trim() ?? "";
            object picked;
            if (text.Length == 0)
            {
                picked = Nullable.GetUnderlyingType(typeof(T)) != null ? null : DateTime.MinValue;
            }
            else if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            {
                var old = toDateTime(Date);
                if (!withTime && old != null)
                {
                    // A date-only input keeps the old time of day.
                    date = date.Date + old.Value.TimeOfDay;
                }
                picked = DateTime.SpecifyKind(date, old?.Kind ?? DateTimeKind.Unspecified);
            }
            else
            {
                StateHasChanged();
                return;
            }
            Date = (T)picked;
            await DateChanged.InvokeAsync(Date);
            FieldValues.NotifyFieldChanged(EditContext, DateExpression);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var date = toDateTime(Date);
            var hasDate = date != null && date.Value != DateTime.MinValue;
            builder.OpenElement(0, "input");
            builder.AddAttribute(1, "type", withTime ? "datetime-local" : "date");
            if (withTime)
            {
                builder.AddAttribute(2, "step", "1");
            }
            builder.AddAttribute(3, "class", string.IsNullOrWhiteSpace(CssClass) ? "form-control" : "form-control " + CssClass);
            builder.AddAttribute(4, "value", hasDate ? date.Value.ToString(withTime ? DateTimeLocal : DateOnly, CultureInfo.InvariantCulture) : "");
            if (!string.IsNullOrEmpty(NullText))
            {
                builder.AddAttribute(5, "placeholder", NullText);
            }
            if (hasDate && !string.IsNullOrEmpty(DisplayFormat))
            {
                builder.AddAttribute(6, "title", date.Value.ToString(DisplayFormat, CultureInfo.CurrentCulture));
            }
            builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onChange));
            builder.CloseElement();
        }
    }
}
