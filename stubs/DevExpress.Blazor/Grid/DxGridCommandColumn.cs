// Stand-in for DevExpress Blazor (a commercial component library not served here): the grid's
// column of New / Edit / Delete buttons.
namespace DevExpress.Blazor
{
    /// <summary>
    /// A DxGrid column of command buttons: New in the header opens the grid's edit form for a new
    /// row, Edit opens it for the row, Delete raises DataItemDeleting for the row.
    /// </summary>
    public class DxGridCommandColumn : DxGridColumn
    {
    }
}
