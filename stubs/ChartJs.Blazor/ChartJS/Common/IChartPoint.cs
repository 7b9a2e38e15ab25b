// Stand-in for ChartJs.Blazor 1.x: not part of the library's API. It lets the stand-in renderer
// (ChartJsLineChart) read a point's x (or time) and y without knowing its generic type.
namespace ChartJs.Blazor.ChartJS.Common
{
    public interface IChartPoint
    {
        object X { get; }
        object Y { get; }
    }
}
