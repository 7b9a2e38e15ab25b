// Stand-in for DevExpress Blazor (a commercial component library not served here): a list of
// items to choose from, drawn as a Bootstrap list group.
using System.Linq.Expressions;
using DevExpress.Blazor.Internal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace DevExpress.Blazor
{
    /// <summary>
    /// A list of the items of Data (text: TextFieldName value, else the item), each chosen when
    /// its value (ValueFieldName value converted to TValue, else the item) is among Values. A
    /// click chooses the item in place of the chosen one, or clears it when it was chosen, and
    /// raises ValuesChanged. ShowCheckboxes draws a check box before each item.
    /// </summary>
    public class DxListBox<TData, TValue> : ComponentBase
    {
        [CascadingParameter]
        private EditContext EditContext { get; set; }

        /// <summary>The items.</summary>
        [Parameter]
        public IEnumerable<TData> Data { get; set; }

        /// <summary>The item's property whose value is the item's text.</summary>
        [Parameter]
        public string TextFieldName { get; set; }

        /// <summary>The item's property whose value is the item's value.</summary>
        [Parameter]
        public string ValueFieldName { get; set; }

        /// <summary>How many items can be chosen: one.</summary>
        [Parameter]
        public ListBoxSelectionMode SelectionMode { get; set; } = ListBoxSelectionMode.Single;

        /// <summary>Draws a check box before each item.</summary>
        [Parameter]
        public bool ShowCheckboxes { get; set; }

        /// <summary>The values of the chosen items.</summary>
        [Parameter]
        public IEnumerable<TValue> Values { get; set; }

        /// <summary>Raised with the values of the chosen items after a click.</summary>
        [Parameter]
        public EventCallback<IEnumerable<TValue>> ValuesChanged { get; set; }

        /// <summary>The bound field, told to an enclosing form's EditContext on a change.</summary>
        [Parameter]
        public Expression<Func<IEnumerable<TValue>>> ValuesExpression { get; set; }

        private TValue valueOf(TData item)
        {
            if (!string.IsNullOrEmpty(ValueFieldName))
            {
                return (TValue)FieldValues.ConvertTo(FieldValues.Get(item, ValueFieldName), typeof(TValue));
            }
            if (item is TValue value)
            {
                return value;
            }
            return (TValue)FieldValues.ConvertTo(item, typeof(TValue));
        }

        private bool isChosen(TValue value) => Values != null && Values.Contains(value);

        private async Task toggle(TData item)
        {
            var value = valueOf(item);
            // Single selection: the clicked item replaces the chosen one, or clears it when it was chosen.
            Values = isChosen(value) ? new List<TValue>() : new List<TValue> { value };
            await ValuesChanged.InvokeAsync(Values);
            FieldValues.NotifyFieldChanged(EditContext, ValuesExpression);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "list-group");
            foreach (var item in Data ?? Enumerable.Empty<TData>())
            {
                var chosen = isChosen(valueOf(item));
                var text = string.IsNullOrEmpty(TextFieldName) ? FieldValues.ToText(item) : FieldValues.ToText(FieldValues.Get(item, TextFieldName));
                builder.OpenElement(2, "button");
                builder.AddAttribute(3, "type", "button");
                builder.AddAttribute(4, "class", chosen ? "list-group-item list-group-item-action active" : "list-group-item list-group-item-action");
                builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => toggle(item)));
                if (ShowCheckboxes)
                {
                    builder.OpenElement(6, "input");
                    builder.AddAttribute(7, "type", "checkbox");
                    builder.AddAttribute(8, "class", "form-check-input me-2");
                    builder.AddAttribute(9, "checked", chosen);
                    builder.AddAttribute(10, "tabindex", "-1");
                    builder.AddAttribute(11, "style", "pointer-events:none");
                    builder.CloseElement();
                }
                builder.AddContent(12, text);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}
