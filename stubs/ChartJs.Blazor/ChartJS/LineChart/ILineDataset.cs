// Stand-in for ChartJs.Blazor 1.x: not part of the library's API. It is the common, non-generic
// view of LineDataset<T>, so datasets of different point types share one LineData.Datasets list
// and the stand-in renderer can read their labels and points.
using System.Collections.Generic;

namespace ChartJs.Blazor.ChartJS.LineChart
{
    public interface ILineDataset
    {
        string Label { get; }
        IEnumerable<object> Points { get; }
    }
}
