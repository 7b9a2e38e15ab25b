// Stand-in for ChartJs.Blazor 1.x: the whole configuration of a line chart, handed to ChartJsLineChart.
namespace ChartJs.Blazor.ChartJS.LineChart
{
    public class LineConfig
    {
        public LineOptions Options { get; set; }
        /// <summary>
        /// Created with the config, so datasets can be added straight away.
        /// </summary>
        public LineData Data { get; } = new LineData();
    }
}
