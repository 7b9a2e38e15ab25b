// Stand-in for ChartJs.Blazor 1.x: animation settings of a chart.
namespace ChartJs.Blazor.ChartJS.Common.Properties
{
    public class Animation
    {
        /// <summary>
        /// Milliseconds; 0 switches animation off.
        /// </summary>
        public int Duration { get; set; }
    }
}
