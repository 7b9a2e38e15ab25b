// Stand-in for DevExpress Blazor (a commercial component library not served here): the older
// typed data grid, drawn as a plain Bootstrap table.
using DevExpress.Blazor.Internal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace DevExpress.Blazor
{
    /// <summary>What a DxDataGridColumn sees of its grid, whatever the grid's row type.</summary>
    internal interface IDataGridColumnOwner
    {
        void AddColumn(DxDataGridColumn column);
        void RemoveColumn(DxDataGridColumn column);
        void ColumnChanged();
    }

    /// <summary>
    /// A grid over a list of T: a &lt;table class="table"&gt; with a header row of the
    /// DxDataGridColumn captions (click to sort), one row per item on the current page and a pager
    /// when PageSize is set and the items do not fit one page. A click on a row selects it and
    /// calls SingleSelectedDataRowChanged.
    /// </summary>
    public class DxDataGrid<T> : ComponentBase, IDataGridColumnOwner
    {
        private readonly List<DxDataGridColumn> columns = new List<DxDataGridColumn>();
        private bool columnsChanged;
        private DxDataGridColumn sortColumn;
        private bool sortDescending;
        private int pageIndex;
        private T selected;
        private T lastSelectedParameter;

        /// <summary>The rows.</summary>
        [Parameter]
        public IEnumerable<T> Data { get; set; }

        /// <summary>The columns: DxDataGridColumn components.</summary>
        [Parameter]
        public RenderFragment ChildContent { get; set; }

        /// <summary>Field that identifies a row; the selection is matched by it when the list is reloaded.</summary>
        [Parameter]
        public string KeyFieldName { get; set; }

        /// <summary>CSS classes added to the grid's outer div.</summary>
        [Parameter]
        public string CssClass { get; set; }

        /// <summary>Rows per page; 0 or less shows all rows.</summary>
        [Parameter]
        public int PageSize { get; set; }

        /// <summary>The selected row (highlighted).</summary>
        [Parameter]
        public T SingleSelectedDataRow { get; set; }

        /// <summary>Called with the row a click selected.</summary>
        [Parameter]
        public Action<T> SingleSelectedDataRowChanged { get; set; }

        void IDataGridColumnOwner.AddColumn(DxDataGridColumn column)
        {
            if (!columns.Contains(column))
            {
                columns.Add(column);
                ((IDataGridColumnOwner)this).ColumnChanged();
            }
        }

        void IDataGridColumnOwner.RemoveColumn(DxDataGridColumn column)
        {
            if (columns.Remove(column))
            {
                if (sortColumn == column)
                {
                    sortColumn = null;
                }
                ((IDataGridColumnOwner)this).ColumnChanged();
            }
        }

        void IDataGridColumnOwner.ColumnChanged()
        {
            if (!columnsChanged)
            {
                columnsChanged = true;
                StateHasChanged();
            }
        }

        protected override void OnParametersSet()
        {
            if (!EqualityComparer<T>.Default.Equals(SingleSelectedDataRow, lastSelectedParameter))
            {
                lastSelectedParameter = SingleSelectedDataRow;
                selected = SingleSelectedDataRow;
            }
        }

        protected override void OnAfterRender(bool firstRender)
        {
            columnsChanged = false;
        }

        private bool isSelected(T item)
        {
            if (item == null || selected == null)
            {
                return false;
            }
            if (!string.IsNullOrEmpty(KeyFieldName))
            {
                var key = FieldValues.Get(item, KeyFieldName);
                return key != null && Equals(key, FieldValues.Get(selected, KeyFieldName));
            }
            return EqualityComparer<T>.Default.Equals(item, selected);
        }

        private void select(T item)
        {
            selected = item;
            SingleSelectedDataRowChanged?.Invoke(item);
        }

        private void sortBy(DxDataGridColumn column)
        {
            sortDescending = sortColumn == column && !sortDescending;
            sortColumn = column;
            pageIndex = 0;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var rows = (Data ?? Enumerable.Empty<T>()).ToList();
            if (sortColumn != null && !string.IsNullOrEmpty(sortColumn.Field))
            {
                var comparer = Comparer<object>.Create(FieldValues.Compare);
                rows = (sortDescending
                    ? rows.OrderByDescending(r => FieldValues.Get(r, sortColumn.Field), comparer)
                    : rows.OrderBy(r => FieldValues.Get(r, sortColumn.Field), comparer)).ToList();
            }
            var pages = PageSize > 0 && rows.Count > 0 ? (rows.Count + PageSize - 1) / PageSize : 1;
            pageIndex = Math.Min(pageIndex, pages - 1);
            var first = PageSize > 0 ? pageIndex * PageSize : 0;
            var last = PageSize > 0 ? Math.Min(first + PageSize, rows.Count) : rows.Count;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", string.IsNullOrWhiteSpace(CssClass) ? "dx-data-grid" : "dx-data-grid " + CssClass);

            builder.OpenComponent<CascadingValue<IDataGridColumnOwner>>(2);
            builder.AddComponentParameter(3, "Value", (IDataGridColumnOwner)this);
            builder.AddComponentParameter(4, "IsFixed", true);
            builder.AddComponentParameter(5, "ChildContent", ChildContent);
            builder.CloseComponent();

            builder.OpenElement(10, "table");
            builder.AddAttribute(11, "class", "table table-sm table-hover");
            builder.OpenElement(12, "thead");
            builder.OpenElement(13, "tr");
            foreach (var column in columns)
            {
                builder.OpenElement(14, "th");
                builder.AddAttribute(15, "role", "button");
                builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => sortBy(column)));
                builder.AddContent(17, column.Caption ?? column.Field);
                if (sortColumn == column)
                {
                    builder.AddContent(18, sortDescending ? " \u25BC" : " \u25B2");
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(20, "tbody");
            if (rows.Count == 0)
            {
                builder.OpenElement(21, "tr");
                builder.OpenElement(22, "td");
                builder.AddAttribute(23, "colspan", Math.Max(columns.Count, 1));
                builder.AddAttribute(24, "class", "text-muted");
                builder.AddContent(25, "No data to display");
                builder.CloseElement();
                builder.CloseElement();
            }
            for (var index = first; index < last; index++)
            {
                var item = rows[index];
                builder.OpenElement(30, "tr");
                if (isSelected(item))
                {
                    builder.AddAttribute(31, "class", "table-active");
                }
                builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => select(item)));
                foreach (var column in columns)
                {
                    builder.OpenElement(33, "td");
                    builder.AddContent(34, FieldValues.ToText(FieldValues.Get(item, column.Field)));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            if (pages > 1)
            {
                builder.OpenElement(40, "nav");
                builder.AddAttribute(41, "class", "dx-grid-pager d-flex align-items-center gap-2 my-2");
                builder.OpenElement(42, "button");
                builder.AddAttribute(43, "type", "button");
                builder.AddAttribute(44, "class", "btn btn-sm btn-outline-secondary");
                builder.AddAttribute(45, "disabled", pageIndex <= 0);
                builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => pageIndex = Math.Max(0, pageIndex - 1)));
                builder.AddContent(47, "\u00AB");
                builder.CloseElement();
                builder.OpenElement(48, "span");
                builder.AddContent(49, $"{pageIndex + 1} / {pages}");
                builder.CloseElement();
                builder.OpenElement(50, "button");
                builder.AddAttribute(51, "type", "button");
                builder.AddAttribute(52, "class", "btn btn-sm btn-outline-secondary");
                builder.AddAttribute(53, "disabled", pageIndex >= pages - 1);
                builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => pageIndex = Math.Min(pages - 1, pageIndex + 1)));
                builder.AddContent(55, "\u00BB");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}
