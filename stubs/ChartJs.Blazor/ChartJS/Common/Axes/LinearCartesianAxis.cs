// Stand-in for ChartJs.Blazor 1.x: a numeric axis.
using ChartJs.Blazor.ChartJS.Common.Axes.Ticks;

namespace ChartJs.Blazor.ChartJS.Common.Axes
{
    public class LinearCartesianAxis : CartesianAxis
    {
        public LinearCartesianTicks Ticks { get; set; }
    }
}
