// Stand-in for ChartJs.Blazor 1.x: tick settings of a numeric axis.
namespace ChartJs.Blazor.ChartJS.Common.Axes.Ticks
{
    public class LinearCartesianTicks
    {
        public bool BeginAtZero { get; set; }
        public bool Reverse { get; set; }
        /// <summary>
        /// Null lets the chart fit the limits and step to the data.
        /// </summary>
        public double? Max { get; set; }
        public double? Min { get; set; }
        public double? StepSize { get; set; }
    }
}
