// Stand-in for ChartJs.Blazor 1.x: where a time axis takes its ticks from.
namespace ChartJs.Blazor.ChartJS.Common.Enums
{
    public enum TickSource
    {
        Data
    }
}
