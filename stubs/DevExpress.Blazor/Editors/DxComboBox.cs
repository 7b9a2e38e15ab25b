// Stand-in for DevExpress Blazor (a commercial component library not served here): a drop-down
// editor, drawn as a select.
using System.Globalization;
using System.Linq.Expressions;
using DevExpress.Blazor.Internal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace DevExpress.Blazor
{
    /// <summary>
    /// A &lt;select class="form-select"&gt; over the items of Data. An item's text is its
    /// TextFieldName value, else its DxListEditorColumn values placed by TextFieldFormat (joined by
    /// spaces without one), else the item itself. Its value is its ValueFieldName value converted
    /// to TValue, else the item itself. The option whose value equals Value is chosen; choosing
    /// another raises ValueChanged and SelectedItemChanged. With FilteringMode a search box above
    /// the list keeps the items whose text contains what is typed. An empty choice clears the
    /// value: it is offered while nothing is chosen, and always with ClearButtonDisplayMode.
    /// </summary>
    public class DxComboBox<TData, TValue> : ComponentBase, IListEditorColumnOwner
    {
        private readonly List<DxListEditorColumn> columns = new List<DxListEditorColumn>();
        private bool columnsChanged;
        private TValue current;
        private TValue lastValueParameter;
        private bool valueSeen;
        private string filterText = "";

        [CascadingParameter]
        private EditContext EditContext { get; set; }

        /// <summary>The items.</summary>
        [Parameter]
        public IEnumerable<TData> Data { get; set; }

        /// <summary>The chosen value.</summary>
        [Parameter]
        public TValue Value { get; set; }

        /// <summary>Raised with the value of the chosen item (default when cleared).</summary>
        [Parameter]
        public EventCallback<TValue> ValueChanged { get; set; }

        /// <summary>The bound field, told to an enclosing form's EditContext on a change.</summary>
        [Parameter]
        public Expression<Func<TValue>> ValueExpression { get; set; }

        /// <summary>Raised with the chosen item (default when cleared).</summary>
        [Parameter]
        public EventCallback<TData> SelectedItemChanged { get; set; }

        /// <summary>The item's property whose value is the item's text.</summary>
        [Parameter]
        public string TextFieldName { get; set; }

        /// <summary>The item's property whose value is the item's value.</summary>
        [Parameter]
        public string ValueFieldName { get; set; }

        /// <summary>Composite format of an item's text from its columns' values ({0} {1} ...).</summary>
        [Parameter]
        public string TextFieldFormat { get; set; }

        /// <summary>Columns whose values make up an item's text: DxListEditorColumn components.</summary>
        [Parameter]
        public RenderFragment Columns { get; set; }

        /// <summary>Shows a search box that filters the items.</summary>
        [Parameter]
        public DataGridFilteringMode? FilteringMode { get; set; }

        /// <summary>Auto always offers the empty choice that clears the value.</summary>
        [Parameter]
        public DataEditorClearButtonDisplayMode? ClearButtonDisplayMode { get; set; }

        /// <summary>CSS max-height of the list (applied to the select element).</summary>
        [Parameter]
        public string PopupMaxHeight { get; set; }

        void IListEditorColumnOwner.AddColumn(DxListEditorColumn column)
        {
            if (!columns.Contains(column))
            {
                columns.Add(column);
                ((IListEditorColumnOwner)this).ColumnChanged();
            }
        }

        void IListEditorColumnOwner.RemoveColumn(DxListEditorColumn column)
        {
            if (columns.Remove(column))
            {
                ((IListEditorColumnOwner)this).ColumnChanged();
            }
        }

        void IListEditorColumnOwner.ColumnChanged()
        {
            if (!columnsChanged)
            {
                columnsChanged = true;
                StateHasChanged();
            }
        }

        protected override void OnParametersSet()
        {
            if (!valueSeen || !EqualityComparer<TValue>.Default.Equals(Value, lastValueParameter))
            {
                valueSeen = true;
                lastValueParameter = Value;
                current = Value;
            }
        }

        protected override void OnAfterRender(bool firstRender)
        {
            columnsChanged = false;
        }

        private string textOf(TData item)
        {
            if (item == null)
            {
                return "";
            }
            if (!string.IsNullOrEmpty(TextFieldName))
            {
                return FieldValues.ToText(FieldValues.Get(item, TextFieldName));
            }
            var values = columns.Count > 0
                ? columns.Select(c => FieldValues.Get(item, c.FieldName)).ToArray()
                : new object[] { item };
            if (!string.IsNullOrEmpty(TextFieldFormat))
            {
                try
                {
                    return string.Format(CultureInfo.CurrentCulture, TextFieldFormat, values);
                }
                catch (FormatException)
                {
                    // The format names more columns than are known yet (the columns register
                    // after the first draw): fall through to the plain text.
                }
            }
            return string.Join(" ", values.Select(FieldValues.ToText));
        }

        private TValue valueOf(TData item)
        {
            if (item == null)
            {
                return default;
            }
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

        private async Task onChange(List<TData> items, ChangeEventArgs e)
        {
            var item = default(TData);
            if (int.TryParse(e.Value as string, NumberStyles.Integer, CultureInfo.InvariantCulture, out var index) && index >= 0 && index < items.Count)
            {
                item = items[index];
            }
            current = valueOf(item);
            await ValueChanged.InvokeAsync(current);
            await SelectedItemChanged.InvokeAsync(item);
            FieldValues.NotifyFieldChanged(EditContext, ValueExpression);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var items = (Data ?? Enumerable.Empty<TData>()).ToList();
            var chosen = items.FindIndex(i => EqualityComparer<TValue>.Default.Equals(valueOf(i), current));
            if (current == null)
            {
                chosen = -1;
            }

            builder.OpenComponent<CascadingValue<IListEditorColumnOwner>>(0);
            builder.AddComponentParameter(1, "Value", (IListEditorColumnOwner)this);
            builder.AddComponentParameter(2, "IsFixed", true);
            builder.AddComponentParameter(3, "ChildContent", Columns);
            builder.CloseComponent();

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "dx-combobox");
            if (FilteringMode == DataGridFilteringMode.Contains)
            {
                builder.OpenElement(6, "input");
                builder.AddAttribute(7, "type", "search");
                builder.AddAttribute(8, "class", "form-control form-control-sm mb-1");
                builder.AddAttribute(9, "value", filterText);
                builder.AddAttribute(10, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => filterText = e.Value as string ?? ""));
                builder.CloseElement();
            }

            builder.OpenElement(11, "select");
            builder.AddAttribute(12, "class", "form-select");
            if (!string.IsNullOrEmpty(PopupMaxHeight))
            {
                builder.AddAttribute(13, "style", "max-height:" + PopupMaxHeight);
            }
            if (columns.Count > 0)
            {
                builder.AddAttribute(14, "title", string.Join(" / ", columns.Select(c => c.Caption ?? c.FieldName)));
            }
            builder.AddAttribute(15, "value", chosen >= 0 ? chosen.ToString(CultureInfo.InvariantCulture) : "");
            builder.AddAttribute(16, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => onChange(items, e)));
            if (chosen < 0 || ClearButtonDisplayMode == DataEditorClearButtonDisplayMode.Auto)
            {
                builder.OpenElement(17, "option");
                builder.AddAttribute(18, "value", "");
                builder.CloseElement();
            }
            for (var index = 0; index < items.Count; index++)
            {
                var text = textOf(items[index]);
                if (index != chosen && filterText.Length > 0 && text.IndexOf(filterText, StringComparison.CurrentCultureIgnoreCase) < 0)
                {
                    continue;
                }
                builder.OpenElement(19, "option");
                builder.AddAttribute(20, "value", index.ToString(CultureInfo.InvariantCulture));
                builder.AddContent(21, text);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
