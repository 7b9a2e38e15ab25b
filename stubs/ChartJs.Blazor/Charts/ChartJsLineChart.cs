// Stand-in for ChartJs.Blazor 1.x: the line chart component.
// It stands in for the library's canvas renderer (Chart.js drawing on a <canvas> through JS
// interop): instead of drawing, it shows each dataset of Config as a small HTML table, the
// dataset's label above it and one row per point (x or time, and y).
using ChartJs.Blazor.ChartJS.Common;
using ChartJs.Blazor.ChartJS.Common.Axes;
using ChartJs.Blazor.ChartJS.LineChart;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace ChartJs.Blazor.Charts
{
    public class ChartJsLineChart : ComponentBase
    {
        /// <summary>
        /// Used when no time axis gives a TooltipFormat.
        /// </summary>
        private const string defaultTimeFormat = "dd.MM.yyyy HH:mm:ss";

        [Parameter]
        public LineConfig Config { get; set; }

        /// <summary>
        /// Width and Height are the canvas size in pixels. A responsive chart fills its container's
        /// width and keeps the Width : Height ratio (2 : 1 when not given).
        /// </summary>
        [Parameter]
        public int? Width { get; set; }

        [Parameter]
        public int? Height { get; set; }

        /// <summary>
        /// Shows the config again, after the caller has changed its datasets or axes in place.
        /// </summary>
        public Task Update()
        {
            return InvokeAsync(StateHasChanged);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "chartjs-line-chart");
            builder.AddAttribute(2, "style", boxStyle());
            if (Config != null)
            {
                var timeAxis = Config.Options?.Scales?.xAxes?.OfType<TimeAxis>().FirstOrDefault();
                var timeFormat = toDotNetFormat(timeAxis?.Time?.TooltipFormat) ?? defaultTimeFormat;
                foreach (var dataset in Config.Data.Datasets)
                {
                    builder.OpenRegion(3);
                    renderDataset(builder, dataset, timeAxis != null, timeFormat);
                    builder.CloseRegion();
                }
            }
            builder.CloseElement();
        }

        private void renderDataset(RenderTreeBuilder builder, ILineDataset dataset, bool timeAxis, string timeFormat)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "chartjs-dataset");
            builder.OpenElement(2, "h6");
            builder.AddContent(3, dataset.Label);
            builder.CloseElement();
            builder.OpenElement(4, "table");
            builder.AddAttribute(5, "class", "table table-sm");
            builder.OpenElement(6, "thead");
            builder.OpenElement(7, "tr");
            builder.OpenElement(8, "th");
            builder.AddContent(9, timeAxis ? "Время" : "X");
            builder.CloseElement();
            builder.OpenElement(10, "th");
            builder.AddContent(11, "Значение");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(12, "tbody");
            foreach (var point in dataset.Points)
            {
                builder.OpenElement(13, "tr");
                if (point is IChartPoint p)
                {
                    builder.OpenElement(14, "td");
                    builder.AddContent(15, formatValue(p.X, timeFormat));
                    builder.CloseElement();
                    builder.OpenElement(16, "td");
                    builder.AddContent(17, formatValue(p.Y, timeFormat));
                    builder.CloseElement();
                }
                else
                {
                    // A bare value has no x of its own: its place in the list stands for it.
                    builder.OpenElement(18, "td");
                    builder.CloseElement();
                    builder.OpenElement(19, "td");
                    builder.AddContent(20, formatValue(point, timeFormat));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        private string boxStyle()
        {
            var width = Width ?? 2;
            var height = Height ?? 1;
            if (Config?.Options?.Responsive == true)
            {
                return $"width: 100%; aspect-ratio: {width} / {height}; overflow: auto;";
            }
            if (Width.HasValue && Height.HasValue)
            {
                return $"width: {Width}px; height: {Height}px; overflow: auto;";
            }
            return "overflow: auto;";
        }

        private static string formatValue(object value, string timeFormat)
        {
            switch (value)
            {
                case null:
                    return "";
                case DateTime time:
                    return time.ToString(timeFormat, CultureInfo.InvariantCulture);
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.CurrentCulture);
                default:
                    return value.ToString();
            }
        }

        /// <summary>
        /// Turns a moment.js format ("DD.MM.YYYY HH:mm:ss.SSS") into a .NET one ("dd.MM.yyyy
        /// HH:mm:ss.fff"). MM, HH, mm and ss mean the same in both.
        /// </summary>
        private static string toDotNetFormat(string momentFormat)
        {
            if (string.IsNullOrEmpty(momentFormat))
            {
                return null;
            }
            return momentFormat
                .Replace("YYYY", "yyyy")
                .Replace("YY", "yy")
                .Replace("DD", "dd")
                .Replace("SSS", "fff");
        }
    }
}
