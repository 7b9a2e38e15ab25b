// Stand-in for DevExpress Blazor (a commercial component library not served here): what the
// columns of a DxGrid share.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace DevExpress.Blazor
{
    /// <summary>
    /// A column of a DxGrid, declared in the grid's Columns. A column draws nothing itself: it
    /// registers with the grid, which draws the header, filter and data cells from it.
    /// </summary>
    public abstract class DxGridColumn : ComponentBase, IDisposable
    {
        private string lastState;

        [CascadingParameter]
        private DxGrid Grid { get; set; }

        /// <summary>CSS width of the column, such as "12em" or "200px".</summary>
        [Parameter]
        public string Width { get; set; }

        protected override void OnInitialized()
        {
            Grid?.AddColumn(this);
        }

        protected override void OnParametersSet()
        {
            // The grid draws from the column's parameters, so it redraws when they change. The
            // templates are left out of the comparison: a parent's redraw hands new template
            // delegates every time, and the grid reads them fresh on each draw anyway.
            var state = StateKey();
            if (state != lastState)
            {
                lastState = state;
                OnStateChanged();
                Grid?.ColumnChanged();
            }
        }

        /// <summary>A text that changes whenever a parameter the grid draws from changes.</summary>
        internal virtual string StateKey() => Width;

        /// <summary>Called before the grid hears of a parameter change.</summary>
        internal virtual void OnStateChanged()
        {
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
        }

        public void Dispose()
        {
            Grid?.RemoveColumn(this);
        }
    }
}
