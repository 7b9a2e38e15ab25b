// Stand-in for DevExpress Blazor (a commercial component library not served here): the enums the
// program names. Each holds only the members the program uses.
namespace DevExpress.Blazor
{
    /// <summary>Bootstrap version the components' markup targets (GlobalOptions.BootstrapVersion).</summary>
    public enum BootstrapVersion
    {
        /// <summary>Bootstrap 5: the stand-in's markup uses its classes (form-select, btn-close ...).</summary>
        v5
    }

    /// <summary>Size of the components (GlobalOptions.SizeMode).</summary>
    public enum SizeMode
    {
        /// <summary>Bootstrap's normal control size.</summary>
        Medium
    }

    /// <summary>Colour of a DxButton: the Bootstrap button variant btn-primary, btn-secondary ...</summary>
    public enum ButtonRenderStyle
    {
        Primary,
        Secondary,
        Success,
        Danger
    }

    /// <summary>Fill of a DxButton. Without a mode the button is filled with its colour.</summary>
    public enum ButtonRenderStyleMode
    {
        /// <summary>Only the border and text take the colour (btn-outline-*).</summary>
        Outline
    }

    /// <summary>Where a DxGrid draws its pager.</summary>
    public enum GridPagerPosition
    {
        Top,
        Bottom
    }

    /// <summary>How many rows of a DxGrid can be selected.</summary>
    public enum GridSelectionMode
    {
        /// <summary>One row: SelectedDataItem.</summary>
        Single
    }

    /// <summary>How a DxGrid's filter row compares a row's value with the filter.</summary>
    public enum GridFilterRowOperatorType
    {
        /// <summary>The value's text contains the filter's text, ignoring case (the default).</summary>
        Contains,
        /// <summary>The value is greater than or equal to the filter, compared in the value's type.</summary>
        GreaterOrEqual
    }

    /// <summary>Initial sort order of a DxGrid column; without one the column starts unsorted.</summary>
    public enum GridColumnSortOrder
    {
        Descending
    }

    /// <summary>How a DxComboBox filters its items by typed text. Without a mode it shows no filter box.</summary>
    public enum DataGridFilteringMode
    {
        /// <summary>Items whose text contains the typed text, ignoring case.</summary>
        Contains
    }

    /// <summary>When a DxComboBox offers to clear its value. Without a mode it offers it only while no item is chosen.</summary>
    public enum DataEditorClearButtonDisplayMode
    {
        /// <summary>An empty choice is always offered, so the value can be cleared.</summary>
        Auto
    }

    /// <summary>How many items of a DxListBox can be chosen.</summary>
    public enum ListBoxSelectionMode
    {
        /// <summary>One item: choosing another replaces it, choosing it again clears it.</summary>
        Single
    }
}
