// Stand-in for DevExpress Blazor (a commercial component library not served here): a column of
// the older typed data grid.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace DevExpress.Blazor
{
    /// <summary>
    /// A DxDataGrid column showing the Field value of each row under Caption. It draws nothing
    /// itself: it registers with its grid, which draws the cells.
    /// </summary>
    public class DxDataGridColumn : ComponentBase, IDisposable
    {
        private string lastState;

        [CascadingParameter]
        private IDataGridColumnOwner Owner { get; set; }

        /// <summary>Name of the row's property (or a dotted path) the column shows.</summary>
        [Parameter]
        public string Field { get; set; }

        /// <summary>Header text; Field when not given.</summary>
        [Parameter]
        public string Caption { get; set; }

        protected override void OnInitialized()
        {
            Owner?.AddColumn(this);
        }

        protected override void OnParametersSet()
        {
            var state = Field + "\u001f" + Caption;
            if (state != lastState)
            {
                lastState = state;
                Owner?.ColumnChanged();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
        }

        public void Dispose()
        {
            Owner?.RemoveColumn(this);
        }
    }
}
