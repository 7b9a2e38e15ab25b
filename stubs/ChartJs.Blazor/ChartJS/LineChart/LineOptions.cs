// Stand-in for ChartJs.Blazor 1.x: options of a line chart.
using ChartJs.Blazor.ChartJS.Common.Axes;
using ChartJs.Blazor.ChartJS.Common.Properties;

namespace ChartJs.Blazor.ChartJS.LineChart
{
    public class LineOptions
    {
        public bool Responsive { get; set; }
        public Scales Scales { get; set; }
        public Animation Animation { get; set; }
        public Tooltips Tooltips { get; set; }
    }
}
