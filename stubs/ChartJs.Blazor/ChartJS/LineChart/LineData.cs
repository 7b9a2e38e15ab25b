// Stand-in for ChartJs.Blazor 1.x: the datasets of a line chart.
using System.Collections.Generic;

namespace ChartJs.Blazor.ChartJS.LineChart
{
    public class LineData
    {
        /// <summary>
        /// The order of the list is the legend and drawing order.
        /// </summary>
        public List<ILineDataset> Datasets { get; } = new List<ILineDataset>();
    }
}
