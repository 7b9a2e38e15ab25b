// Stand-in for ChartJs.Blazor 1.x: a point in time handed to the chart (moment.js on the script side).
using System;

namespace ChartJs.Blazor.ChartJS.Common.Time
{
    public class Moment
    {
        public Moment(DateTime time)
        {
            Value = time;
        }

        public DateTime Value { get; }
    }
}
