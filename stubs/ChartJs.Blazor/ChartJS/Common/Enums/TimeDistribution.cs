// Stand-in for ChartJs.Blazor 1.x: how a time axis spreads its points.
namespace ChartJs.Blazor.ChartJS.Common.Enums
{
    public enum TimeDistribution
    {
        Linear
    }
}
