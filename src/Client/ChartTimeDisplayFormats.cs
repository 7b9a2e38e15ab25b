/*
 * Holds the Chart.js display formats for time axes in a day-and-time style, one per time unit from
 * milliseconds up to hours.
 */
using ChartJs.Blazor.ChartJS.Common.Enums;
using System.Collections.Generic;

namespace manager.client
{
    public static class ChartTimeDisplayFormats
    {
        public static Dictionary<TimeMeasurement, string> DayTime
        {
            get
            {
                // A fresh dictionary is built on every read, so a caller can change its copy
                // without affecting other charts; the hour format prints a literal 00 for minutes.
                return new Dictionary<TimeMeasurement, string>()
                {
                    { TimeMeasurement.Millisecond, "DD.MM HH:mm:ss.SSS" },
                    { TimeMeasurement.Second, "DD.MM HH:mm:ss" },
                    { TimeMeasurement.Minute, "DD.MM HH:mm" },
                    { TimeMeasurement.Hour, "DD.MM HH:00" }
                };
            }
        }
    }
}
