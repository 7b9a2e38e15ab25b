// Stand-in for DevExpress Blazor (a commercial component library not served here): the data grid,
// drawn as a plain Bootstrap table.
using System.Collections;
using DevExpress.Blazor.Internal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace DevExpress.Blazor
{
    /// <summary>
    /// A grid over Data: a list of rows, or a GridDevExtremeDataSource that it loads from a server.
    /// Draws a &lt;table class="table"&gt; with a header row of the columns' captions (click to
    /// sort), an optional filter row, one row per data item on the current page and a pager when
    /// the rows do not fit one page. A click on a row selects it (SelectedDataItem) and raises
    /// RowClick. A DxGridCommandColumn adds New / Edit / Delete: New and Edit show EditFormTemplate
    /// with Save and Cancel; Save raises EditModelSaving, Delete raises DataItemDeleting, and both
    /// reload the rows afterwards.
    /// </summary>
    public class DxGrid : ComponentBase
    {
        private readonly List<DxGridColumn> columns = new List<DxGridColumn>();
        private bool columnsChanged;

        private object data;
        private IGridRemoteDataSource remote;
        private IList remoteRows;
        private bool loading;
        private string loadError;
        private int loadVersion;

        private List<object> visibleRows = new List<object>();
        private int pageIndex;
        private int? pageSize;
        private int lastPageSizeParameter;

        private DxGridDataColumn sortColumn;
        private bool sortDescending;
        private bool sortChosen;

        private object selected;
        private object lastSelectedParameter;

        private bool editing;
        private bool editIsNew;
        private object editDataItem;
        private object editModel;

        /// <summary>The rows: an IEnumerable of items, or a GridDevExtremeDataSource.</summary>
        [Parameter]
        public object Data { get; set; }

        /// <summary>The columns: DxGridDataColumn and DxGridCommandColumn components.</summary>
        [Parameter]
        public RenderFragment Columns { get; set; }

        /// <summary>Field that identifies a row; the selection and the edited row are matched by it across reloads.</summary>
        [Parameter]
        public string KeyFieldName { get; set; }

        /// <summary>CSS classes added to the grid's outer div.</summary>
        [Parameter]
        public string CssClass { get; set; }

        /// <summary>Rows per page; 0 or less shows all rows.</summary>
        [Parameter]
        public int PageSize { get; set; } = 10;

        /// <summary>Shows a page-size choice in the pager.</summary>
        [Parameter]
        public bool PageSizeSelectorVisible { get; set; }

        /// <summary>The page sizes the pager offers; PageSize is always among them.</summary>
        [Parameter]
        public IReadOnlyList<int> PageSizeSelectorItems { get; set; }

        /// <summary>Above or below the table (below by default).</summary>
        [Parameter]
        public GridPagerPosition PagerPosition { get; set; } = GridPagerPosition.Bottom;

        /// <summary>Clicking a column header sorts by that column.</summary>
        [Parameter]
        public bool AllowSort { get; set; } = true;

        /// <summary>Shows a row of filter boxes under the header.</summary>
        [Parameter]
        public bool ShowFilterRow { get; set; }

        /// <summary>A click on a row selects it.</summary>
        [Parameter]
        public bool AllowSelectRowByClick { get; set; }

        /// <summary>With Single, a click on a row selects it even without AllowSelectRowByClick.</summary>
        [Parameter]
        public GridSelectionMode? SelectionMode { get; set; }

        /// <summary>The selected row (highlighted).</summary>
        [Parameter]
        public object SelectedDataItem { get; set; }

        /// <summary>Raised with the row a click selected.</summary>
        [Parameter]
        public EventCallback<object> SelectedDataItemChanged { get; set; }

        /// <summary>Raised after a click on a data row (and after its selection).</summary>
        [Parameter]
        public EventCallback<GridRowClickEventArgs> RowClick { get; set; }

        /// <summary>The edit form's content; its context's EditModel is the object to edit.</summary>
        [Parameter]
        public RenderFragment<GridEditFormTemplateContext> EditFormTemplate { get; set; }

        /// <summary>Raised when the edit form opens, so the handler can fill in the edit model.</summary>
        [Parameter]
        public EventCallback<GridCustomizeEditModelEventArgs> CustomizeEditModel { get; set; }

        /// <summary>Raised by the edit form's Save; the grid reloads afterwards.</summary>
        [Parameter]
        public EventCallback<GridEditModelSavingEventArgs> EditModelSaving { get; set; }

        /// <summary>Raised by a row's Delete; the grid reloads afterwards.</summary>
        [Parameter]
        public EventCallback<GridDataItemDeletingEventArgs> DataItemDeleting { get; set; }

        /// <summary>
        /// Reads the rows again: a GridDevExtremeDataSource loads them from its server again, a
        /// list is read again on the next draw.
        /// </summary>
        public void Reload()
        {
            if (remote != null)
            {
                _ = InvokeAsync(loadAsync);
            }
            else
            {
                _ = InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// The FieldName value of the row at a position among the filtered and sorted rows (the
        /// VisibleIndex of GridRowClickEventArgs); null outside the rows.
        /// </summary>
        public object GetRowValue(int visibleIndex, string fieldName)
        {
            if (visibleIndex < 0 || visibleIndex >= visibleRows.Count)
            {
                return null;
            }
            return FieldValues.Get(visibleRows[visibleIndex], fieldName);
        }

        internal void AddColumn(DxGridColumn column)
        {
            if (!columns.Contains(column))
            {
                columns.Add(column);
                ColumnChanged();
            }
        }

        internal void RemoveColumn(DxGridColumn column)
        {
            if (columns.Remove(column))
            {
                if (sortColumn == column)
                {
                    sortColumn = null;
                }
                ColumnChanged();
            }
        }

        internal void ColumnChanged()
        {
            if (!columnsChanged)
            {
                columnsChanged = true;
                StateHasChanged();
            }
        }

        internal void SetFilter(DxGridDataColumn column, object value)
        {
            column.CurrentFilter = value;
            pageIndex = 0;
            StateHasChanged();
        }

        protected override void OnParametersSet()
        {
            if (!ReferenceEquals(Data, data))
            {
                data = Data;
                remote = Data as IGridRemoteDataSource;
                remoteRows = null;
                loadError = null;
                pageIndex = 0;
                if (remote != null)
                {
                    _ = loadAsync();
                }
            }
            if (PageSize != lastPageSizeParameter)
            {
                lastPageSizeParameter = PageSize;
                pageSize = null;
                pageIndex = 0;
            }
            if (!Equals(SelectedDataItem, lastSelectedParameter))
            {
                lastSelectedParameter = SelectedDataItem;
                selected = SelectedDataItem;
            }
        }

        protected override void OnAfterRender(bool firstRender)
        {
            columnsChanged = false;
        }

        private async Task loadAsync()
        {
            var source = remote;
            if (source == null)
            {
                return;
            }
            var version = ++loadVersion;
            loading = true;
            loadError = null;
            StateHasChanged();
            try
            {
                // Loads every row in one call, with no cancellation, and keeps them all. Sorting,
                // filtering and paging then happen in memory in computeRows. DevExpress's
                // GridDevExtremeDataSource instead asks its server only for the page, sort order
                // and filter the grid needs.
                var rows = await source.LoadAsync(CancellationToken.None);
                if (version == loadVersion)
                {
                    remoteRows = rows;
                }
            }
            catch (Exception e)
            {
                if (version == loadVersion)
                {
                    loadError = e.Message;
                }
            }
            if (version == loadVersion)
            {
                loading = false;
                StateHasChanged();
            }
        }

        private IEnumerable<object> sourceRows()
        {
            if (remote != null)
            {
                return remoteRows?.Cast<object>() ?? Enumerable.Empty<object>();
            }
            if (Data is IEnumerable enumerable && !(Data is string))
            {
                return enumerable.Cast<object>();
            }
            return Enumerable.Empty<object>();
        }

        private List<DxGridDataColumn> dataColumns() => columns.OfType<DxGridDataColumn>().ToList();

        private void computeRows()
        {
            var dataCols = dataColumns();
            // Only one column ever sorts the rows here: the first column with a SortOrder by
            // lowest SortIndex, or else the last header clicked. DevExpress sorts by every column
            // that has a SortOrder, in SortIndex order, and shift-click adds a column to the sort.
            if (!sortChosen)
            {
                // Until a header is clicked, the column with a SortOrder (lowest SortIndex first) sorts.
                var initial = dataCols.Where(c => c.SortOrder != null)
                    .OrderBy(c => c.SortIndex < 0 ? int.MaxValue : c.SortIndex)
                    .FirstOrDefault();
                sortColumn = initial;
                sortDescending = initial?.SortOrder == GridColumnSortOrder.Descending;
            }
            IEnumerable<object> rows = sourceRows();
            foreach (var column in dataCols.Where(c => c.CurrentFilter != null))
            {
                var filtered = column;
                rows = rows.Where(r => FieldValues.Matches(FieldValues.Get(r, filtered.FieldName), filtered.CurrentFilter, filtered.FilterRowOperatorType));
            }
            var list = rows.ToList();
            if (sortColumn != null && !string.IsNullOrEmpty(sortColumn.FieldName))
            {
                var field = sortColumn.FieldName;
                // A stable sort keeps equal rows in their source order.
                list = (sortDescending
                    ? list.OrderByDescending(r => FieldValues.Get(r, field), Comparer<object>.Create(FieldValues.Compare))
                    : list.OrderBy(r => FieldValues.Get(r, field), Comparer<object>.Create(FieldValues.Compare))).ToList();
            }
            visibleRows = list;
        }

        private int currentPageSize => pageSize ?? PageSize;

        private int pageCount()
        {
            var size = currentPageSize;
            if (size <= 0 || visibleRows.Count == 0)
            {
                return 1;
            }
            return (visibleRows.Count + size - 1) / size;
        }

        private bool sameItem(object a, object b)
        {
            if (a == null || b == null)
            {
                return false;
            }
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if (!string.IsNullOrEmpty(KeyFieldName) && a.GetType() == b.GetType())
            {
                var keyA = FieldValues.Get(a, KeyFieldName);
                return keyA != null && Equals(keyA, FieldValues.Get(b, KeyFieldName));
            }
            return Equals(a, b);
        }

        private async Task onRowClick(object item, int visibleIndex)
        {
            if (AllowSelectRowByClick || SelectionMode != null)
            {
                selected = item;
                await SelectedDataItemChanged.InvokeAsync(item);
            }
            await RowClick.InvokeAsync(new GridRowClickEventArgs(this, visibleIndex));
        }

        private void onHeaderClick(DxGridDataColumn column)
        {
            if (!AllowSort || string.IsNullOrEmpty(column.FieldName))
            {
                return;
            }
            if (sortColumn == column)
            {
                sortDescending = !sortDescending;
            }
            else
            {
                sortColumn = column;
                sortDescending = false;
            }
            sortChosen = true;
            pageIndex = 0;
        }

        private async Task startEdit(object dataItem)
        {
            var isNew = dataItem == null;
            var model = isNew ? FieldValues.Create(FieldValues.ItemType(Data)) : FieldValues.Copy(dataItem);
            await CustomizeEditModel.InvokeAsync(new GridCustomizeEditModelEventArgs { EditModel = model, IsNew = isNew });
            editing = true;
            editIsNew = isNew;
            editDataItem = dataItem;
            editModel = model;
        }

        private void cancelEdit()
        {
            editing = false;
            editIsNew = false;
            editDataItem = null;
            editModel = null;
        }

        private async Task saveEdit()
        {
            var args = new GridEditModelSavingEventArgs { EditModel = editModel, DataItem = editDataItem, IsNew = editIsNew };
            await EditModelSaving.InvokeAsync(args);
            // The form closes and the rows reload whatever the handler did with the arguments. In
            // DevExpress, a handler that sets the arguments' Cancel keeps the edit form open.
            cancelEdit();
            Reload();
        }

        private async Task deleteRow(object dataItem)
        {
            await DataItemDeleting.InvokeAsync(new GridDataItemDeletingEventArgs { DataItem = dataItem });
            if (editing && sameItem(editDataItem, dataItem))
            {
                cancelEdit();
            }
            Reload();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            computeRows();
            var count = pageCount();
            if (pageIndex >= count)
            {
                pageIndex = count - 1;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", string.IsNullOrWhiteSpace(CssClass) ? "dx-grid" : "dx-grid " + CssClass);

            builder.OpenComponent<CascadingValue<DxGrid>>(2);
            builder.AddComponentParameter(3, "Value", this);
            builder.AddComponentParameter(4, "IsFixed", true);
            builder.AddComponentParameter(5, "ChildContent", Columns);
            builder.CloseComponent();

            if (PagerPosition == GridPagerPosition.Top)
            {
                renderPager(builder, count);
            }

            builder.OpenElement(10, "table");
            builder.AddAttribute(11, "class", "table table-sm table-hover");
            builder.OpenElement(12, "thead");
            renderHeader(builder);
            if (ShowFilterRow)
            {
                renderFilterRow(builder);
            }
            builder.CloseElement();
            builder.OpenElement(13, "tbody");
            renderBody(builder);
            builder.CloseElement();
            builder.CloseElement();

            if (PagerPosition == GridPagerPosition.Bottom)
            {
                renderPager(builder, count);
            }
            builder.CloseElement();
        }

        private void renderHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(20, "tr");
            foreach (var column in columns)
            {
                builder.OpenElement(21, "th");
                if (!string.IsNullOrEmpty(column.Width))
                {
                    builder.AddAttribute(22, "style", "width:" + column.Width);
                }
                if (column is DxGridDataColumn dataColumn)
                {
                    if (AllowSort && !string.IsNullOrEmpty(dataColumn.FieldName))
                    {
                        builder.AddAttribute(23, "role", "button");
                        builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => onHeaderClick(dataColumn)));
                    }
                    builder.AddContent(25, dataColumn.DisplayCaption);
                    if (sortColumn == dataColumn)
                    {
                        builder.AddContent(26, sortDescending ? " \u25BC" : " \u25B2");
                    }
                }
                else if (column is DxGridCommandColumn)
                {
                    builder.OpenElement(27, "button");
                    builder.AddAttribute(28, "type", "button");
                    builder.AddAttribute(29, "class", "btn btn-sm btn-link p-0");
                    builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => startEdit(null)));
                    builder.AddContent(31, "New");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        private void renderFilterRow(RenderTreeBuilder builder)
        {
            builder.OpenElement(40, "tr");
            builder.AddAttribute(41, "class", "dx-grid-filter-row");
            foreach (var column in columns)
            {
                builder.OpenElement(42, "td");
                if (column is DxGridDataColumn dataColumn && !string.IsNullOrEmpty(dataColumn.FieldName))
                {
                    if (dataColumn.FilterRowCellTemplate != null)
                    {
                        builder.AddContent(43, dataColumn.FilterRowCellTemplate(new GridDataColumnFilterRowCellTemplateContext(this, dataColumn)));
                    }
                    else
                    {
                        builder.OpenElement(44, "input");
                        builder.AddAttribute(45, "type", "text");
                        builder.AddAttribute(46, "class", "form-control form-control-sm");
                        builder.AddAttribute(47, "value", FieldValues.ToText(dataColumn.CurrentFilter));
                        builder.AddAttribute(48, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this,
                            e => SetFilter(dataColumn, string.IsNullOrEmpty(e.Value as string) ? null : e.Value)));
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        private void renderBody(RenderTreeBuilder builder)
        {
            var span = Math.Max(columns.Count, 1);
            if (editing && editIsNew)
            {
                renderEditForm(builder, span);
            }
            if (loading && remoteRows == null)
            {
                renderMessage(builder, span, "Loading...", "text-muted");
                return;
            }
            if (loadError != null)
            {
                renderMessage(builder, span, loadError, "text-danger");
            }
            if (visibleRows.Count == 0)
            {
                if (loadError == null)
                {
                    renderMessage(builder, span, "No data to display", "text-muted");
                }
                return;
            }

            var size = currentPageSize;
            var first = size > 0 ? pageIndex * size : 0;
            var last = size > 0 ? Math.Min(first + size, visibleRows.Count) : visibleRows.Count;
            for (var index = first; index < last; index++)
            {
                var item = visibleRows[index];
                var visibleIndex = index;
                builder.OpenElement(60, "tr");
                if (sameItem(item, selected))
                {
                    builder.AddAttribute(61, "class", "table-active");
                }
                builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => onRowClick(item, visibleIndex)));
                foreach (var column in columns)
                {
                    builder.OpenElement(63, "td");
                    if (column is DxGridDataColumn dataColumn)
                    {
                        var value = FieldValues.Get(item, dataColumn.FieldName);
                        if (dataColumn.CellDisplayTemplate != null)
                        {
                            builder.AddContent(64, dataColumn.CellDisplayTemplate(new GridDataColumnCellDisplayTemplateContext(item, value)));
                        }
                        else
                        {
                            builder.AddContent(65, FieldValues.ToText(value));
                        }
                    }
                    else if (column is DxGridCommandColumn)
                    {
                        renderCommandButton(builder, "Edit", () => startEdit(item));
                        renderCommandButton(builder, "Delete", () => deleteRow(item));
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
                if (editing && !editIsNew && sameItem(editDataItem, item))
                {
                    renderEditForm(builder, span);
                }
            }
        }

        private void renderCommandButton(RenderTreeBuilder builder, string text, Func<Task> action)
        {
            builder.OpenElement(70, "button");
            builder.AddAttribute(71, "type", "button");
            builder.AddAttribute(72, "class", "btn btn-sm btn-link p-0 me-2");
            builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, action));
            builder.AddEventStopPropagationAttribute(74, "onclick", true);
            builder.AddContent(75, text);
            builder.CloseElement();
        }

        private void renderMessage(RenderTreeBuilder builder, int span, string text, string css)
        {
            builder.OpenElement(80, "tr");
            builder.OpenElement(81, "td");
            builder.AddAttribute(82, "colspan", span);
            builder.AddAttribute(83, "class", css);
            builder.AddContent(84, text);
            builder.CloseElement();
            builder.CloseElement();
        }

        private void renderEditForm(RenderTreeBuilder builder, int span)
        {
            builder.OpenElement(90, "tr");
            builder.AddAttribute(91, "class", "dx-grid-edit-row");
            builder.OpenElement(92, "td");
            builder.AddAttribute(93, "colspan", span);
            if (EditFormTemplate != null)
            {
                builder.AddContent(94, EditFormTemplate(new GridEditFormTemplateContext(editModel)));
            }
            builder.OpenElement(95, "div");
            builder.AddAttribute(96, "class", "d-flex justify-content-end gap-2 mt-2");
            builder.OpenElement(97, "button");
            builder.AddAttribute(98, "type", "button");
            builder.AddAttribute(99, "class", "btn btn-primary");
            builder.AddAttribute(100, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, saveEdit));
            builder.AddContent(101, "Save");
            builder.CloseElement();
            builder.OpenElement(102, "button");
            builder.AddAttribute(103, "type", "button");
            builder.AddAttribute(104, "class", "btn btn-secondary");
            builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, cancelEdit));
            builder.AddContent(106, "Cancel");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void renderPager(RenderTreeBuilder builder, int count)
        {
            var sizes = (PageSizeSelectorItems ?? Array.Empty<int>()).Where(s => s > 0).ToList();
            if (PageSize > 0 && !sizes.Contains(PageSize))
            {
                sizes.Add(PageSize);
            }
            if (currentPageSize > 0 && !sizes.Contains(currentPageSize))
            {
                sizes.Add(currentPageSize);
            }
            sizes.Sort();
            var showSelector = PageSizeSelectorVisible && sizes.Count > 1 && sizes.Count(s => s < visibleRows.Count) > 0;
            if (count <= 1 && !showSelector)
            {
                return;
            }

            builder.OpenElement(110, "nav");
            builder.AddAttribute(111, "class", "dx-grid-pager d-flex align-items-center gap-2 my-2");
            if (count > 1)
            {
                builder.OpenElement(112, "button");
                builder.AddAttribute(113, "type", "button");
                builder.AddAttribute(114, "class", "btn btn-sm btn-outline-secondary");
                builder.AddAttribute(115, "disabled", pageIndex <= 0);
                builder.AddAttribute(116, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => pageIndex = Math.Max(0, pageIndex - 1)));
                builder.AddContent(117, "\u00AB");
                builder.CloseElement();
                builder.OpenElement(118, "span");
                builder.AddContent(119, $"{pageIndex + 1} / {count}");
                builder.CloseElement();
                builder.OpenElement(120, "button");
                builder.AddAttribute(121, "type", "button");
                builder.AddAttribute(122, "class", "btn btn-sm btn-outline-secondary");
                builder.AddAttribute(123, "disabled", pageIndex >= count - 1);
                builder.AddAttribute(124, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => pageIndex = Math.Min(count - 1, pageIndex + 1)));
                builder.AddContent(125, "\u00BB");
                builder.CloseElement();
            }
            if (showSelector)
            {
                builder.OpenElement(126, "select");
                builder.AddAttribute(127, "class", "form-select form-select-sm w-auto");
                builder.AddAttribute(128, "value", currentPageSize.ToString(System.Globalization.CultureInfo.InvariantCulture));
                builder.AddAttribute(129, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
                {
                    if (int.TryParse(e.Value as string, out var size) && size > 0)
                    {
                        pageSize = size;
                        pageIndex = 0;
                    }
                }));
                foreach (var size in sizes)
                {
                    var text = size.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    builder.OpenElement(130, "option");
                    builder.AddAttribute(131, "value", text);
                    builder.AddContent(132, text);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}
