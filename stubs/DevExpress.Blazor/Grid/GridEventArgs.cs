// Stand-in for DevExpress Blazor (a commercial component library not served here): the arguments
// of DxGrid's events and the contexts of its templates.
namespace DevExpress.Blazor
{
    /// <summary>A click on a data row of a DxGrid.</summary>
    public class GridRowClickEventArgs : EventArgs
    {
        public GridRowClickEventArgs(DxGrid grid, int visibleIndex)
        {
            Grid = grid;
            VisibleIndex = visibleIndex;
        }

        /// <summary>The grid; read the row's values with Grid.GetRowValue(VisibleIndex, fieldName).</summary>
        public DxGrid Grid { get; }

        /// <summary>Position of the row among the grid's filtered and sorted rows (over all pages).</summary>
        public int VisibleIndex { get; }
    }

    /// <summary>The edit form's Save: EditModel holds the typed values.</summary>
    public class GridEditModelSavingEventArgs : EventArgs
    {
        /// <summary>The object the edit form changed: a copy of DataItem, or a new item.</summary>
        public object EditModel { get; set; }

        /// <summary>The row that was edited; null for a new row.</summary>
        public object DataItem { get; set; }

        /// <summary>True when the form was opened with New.</summary>
        public bool IsNew { get; set; }
    }

    /// <summary>A row's Delete in the command column.</summary>
    public class GridDataItemDeletingEventArgs : EventArgs
    {
        /// <summary>The row to delete.</summary>
        public object DataItem { get; set; }
    }

    /// <summary>Raised when the edit form opens, before it shows, so the handler can fill in EditModel.</summary>
    public class GridCustomizeEditModelEventArgs : EventArgs
    {
        /// <summary>The object the edit form will change: a copy of the row, or a new item.</summary>
        public object EditModel { get; set; }

        /// <summary>True when the form was opened with New.</summary>
        public bool IsNew { get; set; }
    }

    /// <summary>Context of DxGrid.EditFormTemplate.</summary>
    public class GridEditFormTemplateContext
    {
        public GridEditFormTemplateContext(object editModel)
        {
            EditModel = editModel;
        }

        /// <summary>The object the form's editors change: a copy of the row, or a new item.</summary>
        public object EditModel { get; }
    }

    /// <summary>Context of DxGridDataColumn.CellDisplayTemplate: one cell.</summary>
    public class GridDataColumnCellDisplayTemplateContext
    {
        public GridDataColumnCellDisplayTemplateContext(object dataItem, object value)
        {
            DataItem = dataItem;
            Value = value;
        }

        /// <summary>The row.</summary>
        public object DataItem { get; }

        /// <summary>The row's value of the column's FieldName.</summary>
        public object Value { get; }
    }

    /// <summary>Context of DxGridDataColumn.FilterRowCellTemplate: the column's cell in the filter row.</summary>
    public class GridDataColumnFilterRowCellTemplateContext
    {
        private readonly DxGrid grid;
        private readonly DxGridDataColumn column;

        internal GridDataColumnFilterRowCellTemplateContext(DxGrid grid, DxGridDataColumn column)
        {
            this.grid = grid;
            this.column = column;
        }

        /// <summary>The column's current filter. Setting it filters the grid's rows (null clears the filter).</summary>
        public object FilterRowValue
        {
            get => column.CurrentFilter;
            set => grid.SetFilter(column, value);
        }
    }
}
