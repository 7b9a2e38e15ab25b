// Stand-in for ChartJs.Blazor 1.x: tick settings of a time axis.
using ChartJs.Blazor.ChartJS.Common.Enums;

namespace ChartJs.Blazor.ChartJS.Common.Axes.Ticks
{
    public class TimeTicks
    {
        public TickSource Source { get; set; }
    }
}
