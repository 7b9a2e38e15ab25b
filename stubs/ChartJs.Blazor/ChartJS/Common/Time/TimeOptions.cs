// Stand-in for ChartJs.Blazor 1.x: time settings of a time axis. Formats are moment.js format strings.
using ChartJs.Blazor.ChartJS.Common.Enums;
using System.Collections.Generic;

namespace ChartJs.Blazor.ChartJS.Common.Time
{
    public class TimeOptions
    {
        public TimeMeasurement Unit { get; set; }
        public TimeMeasurement Round { get; set; }
        public string TooltipFormat { get; set; }
        public Dictionary<TimeMeasurement, string> DisplayFormats { get; set; }
    }
}
