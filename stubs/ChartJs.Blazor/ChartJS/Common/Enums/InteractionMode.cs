// Stand-in for ChartJs.Blazor 1.x: which points a tooltip picks.
namespace ChartJs.Blazor.ChartJS.Common.Enums
{
    public enum InteractionMode
    {
        Nearest
    }
}
