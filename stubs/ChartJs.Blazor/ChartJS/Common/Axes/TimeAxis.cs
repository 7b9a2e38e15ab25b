// Stand-in for ChartJs.Blazor 1.x: a time axis.
using ChartJs.Blazor.ChartJS.Common.Axes.Ticks;
using ChartJs.Blazor.ChartJS.Common.Enums;
using ChartJs.Blazor.ChartJS.Common.Time;

namespace ChartJs.Blazor.ChartJS.Common.Axes
{
    public class TimeAxis : CartesianAxis
    {
        public TimeDistribution Distribution { get; set; }
        public TimeTicks Ticks { get; set; }
        public TimeOptions Time { get; set; }
    }
}
