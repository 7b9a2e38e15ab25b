// Stand-in for DevExpress Blazor (a commercial component library not served here): a grid column
// that shows one field of each row.
using Microsoft.AspNetCore.Components;

namespace DevExpress.Blazor
{
    /// <summary>
    /// A DxGrid column showing the FieldName value of each row, under Caption. Clicking the header
    /// sorts by it; the filter row filters by it.
    /// </summary>
    public class DxGridDataColumn : DxGridColumn
    {
        private object lastFilterRowValue;

        /// <summary>Name of the row's property (or a dotted path) the column shows.</summary>
        [Parameter]
        public string FieldName { get; set; }

        /// <summary>Header text; FieldName when not given.</summary>
        [Parameter]
        public string Caption { get; set; }

        /// <summary>Draws a cell; without it the cell shows the value's text.</summary>
        [Parameter]
        public RenderFragment<GridDataColumnCellDisplayTemplateContext> CellDisplayTemplate { get; set; }

        /// <summary>How the filter row compares values with the filter (Contains by default).</summary>
        [Parameter]
        public GridFilterRowOperatorType FilterRowOperatorType { get; set; }

        /// <summary>The column's filter. A new value replaces the filter typed in the filter row.</summary>
        [Parameter]
        public object FilterRowValue { get; set; }

        /// <summary>Draws the column's cell in the filter row; without it the cell is a text box.</summary>
        [Parameter]
        public RenderFragment<GridDataColumnFilterRowCellTemplateContext> FilterRowCellTemplate { get; set; }

        /// <summary>Sorts the grid by this column when it first shows.</summary>
        [Parameter]
        public GridColumnSortOrder? SortOrder { get; set; }

        /// <summary>Among several columns with a SortOrder, the one with the lowest index sorts the grid.</summary>
        [Parameter]
        public int SortIndex { get; set; } = -1;

        /// <summary>The filter now applied: FilterRowValue, or what was typed or chosen since.</summary>
        internal object CurrentFilter { get; set; }

        internal string DisplayCaption => Caption ?? FieldName ?? "";

        internal override string StateKey()
        {
            return string.Join("\u001f", Width, FieldName, Caption, FilterRowOperatorType, SortOrder, SortIndex,
                FilterRowValue?.GetType().FullName, FilterRowValue, CellDisplayTemplate != null, FilterRowCellTemplate != null);
        }

        internal override void OnStateChanged()
        {
            if (!Equals(FilterRowValue, lastFilterRowValue))
            {
                lastFilterRowValue = FilterRowValue;
                CurrentFilter = FilterRowValue;
            }
        }
    }
}
