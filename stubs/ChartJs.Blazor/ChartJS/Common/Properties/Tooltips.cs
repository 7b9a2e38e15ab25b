// Stand-in for ChartJs.Blazor 1.x: tooltip settings of a chart.
using ChartJs.Blazor.ChartJS.Common.Enums;

namespace ChartJs.Blazor.ChartJS.Common.Properties
{
    public class Tooltips
    {
        public InteractionMode Mode { get; set; }
        public bool Intersect { get; set; }
    }
}
