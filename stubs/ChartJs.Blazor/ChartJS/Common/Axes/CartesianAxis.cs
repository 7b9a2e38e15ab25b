// Stand-in for ChartJs.Blazor 1.x: the common part of the x and y axes a chart's Scales holds.
using ChartJs.Blazor.ChartJS.Common.Enums;

namespace ChartJs.Blazor.ChartJS.Common.Axes
{
    public abstract class CartesianAxis
    {
        /// <summary>
        /// A dataset is drawn against the axis whose ID equals its YAxisID.
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// Null leaves the chart's default place (left for a y axis).
        /// </summary>
        public Position? Position { get; set; }
        public bool Stacked { get; set; }
    }
}
