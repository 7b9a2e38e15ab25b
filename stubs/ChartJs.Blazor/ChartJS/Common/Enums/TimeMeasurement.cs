// Stand-in for ChartJs.Blazor 1.x: the time units the callers name (time axis unit, rounding and display formats).
namespace ChartJs.Blazor.ChartJS.Common.Enums
{
    public enum TimeMeasurement
    {
        Millisecond,
        Second,
        Minute,
        Hour
    }
}
