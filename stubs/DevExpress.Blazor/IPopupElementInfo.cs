// Stand-in for DevExpress Blazor (a commercial component library not served here): the context
// DxPopup hands to its templates.
namespace DevExpress.Blazor
{
    /// <summary>The context of a DxPopup's header, body and footer templates.</summary>
    public interface IPopupElementInfo
    {
    }
}
