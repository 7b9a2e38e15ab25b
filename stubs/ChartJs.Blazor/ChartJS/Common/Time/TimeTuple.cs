// Stand-in for ChartJs.Blazor 1.x: one point of a time series, a Moment and its value.
namespace ChartJs.Blazor.ChartJS.Common.Time
{
    public class TimeTuple<T> : IChartPoint
    {
        public TimeTuple(Moment time, T yValue)
        {
            Time = time;
            YValue = yValue;
        }

        public Moment Time { get; }
        public T YValue { get; }

        object IChartPoint.X => Time?.Value;
        object IChartPoint.Y => YValue;
    }
}
