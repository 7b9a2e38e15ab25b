// Stand-in for DevExpress Blazor (a commercial component library not served here): a column of a
// list editor's items.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace DevExpress.Blazor
{
    /// <summary>What a DxListEditorColumn sees of its editor, whatever the editor's types.</summary>
    internal interface IListEditorColumnOwner
    {
        void AddColumn(DxListEditorColumn column);
        void RemoveColumn(DxListEditorColumn column);
        void ColumnChanged();
    }

    /// <summary>
    /// A column of a DxComboBox's items: the item's FieldName value (a dotted path allowed) is one
    /// part of the item's text, placed by the combo box's TextFieldFormat ({0} for the first
    /// column ...). It draws nothing itself.
    /// </summary>
    public class DxListEditorColumn : ComponentBase, IDisposable
    {
        private string lastState;

        [CascadingParameter]
        private IListEditorColumnOwner Owner { get; set; }

        /// <summary>Name of the item's property (or a dotted path) the column shows.</summary>
        [Parameter]
        public string FieldName { get; set; }

        /// <summary>The column's title, listed in the editor's tooltip.</summary>
        [Parameter]
        public string Caption { get; set; }

        protected override void OnInitialized()
        {
            Owner?.AddColumn(this);
        }

        protected override void OnParametersSet()
        {
            var state = FieldName + "\u001f" + Caption;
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
