// Stand-in for ChartJs.Blazor 1.x: the x and y axes of a chart. The lower-case names are the library's.
using System.Collections.Generic;

namespace ChartJs.Blazor.ChartJS.Common.Axes
{
    public class Scales
    {
        public List<CartesianAxis> xAxes { get; set; }
        public List<CartesianAxis> yAxes { get; set; }
    }
}
