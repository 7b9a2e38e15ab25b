// Stand-in for ChartJs.Blazor 1.x: where an axis is placed.
namespace ChartJs.Blazor.ChartJS.Common.Enums
{
    public enum Position
    {
        Right
    }
}
