/*
 * Charts how reserve prices changed for each currency over a chosen time window, as filled line
 * series on a shared time axis. On initialization the chart configuration is built once and a
 * first load is started. Refresh asks the repository for history from the window start up to now,
 * builds one dataset per returned entry, swaps them into the shared config and redraws through the
 * captured chart reference. The refresh button and the period radio buttons all lead to that same
 * load, and changePeriod sets the window key and span first. The config must exist before the
 * first render, because it is passed to the chart component as its Config parameter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using ChartJs.Blazor.ChartJS.Common.Axes;
using ChartJs.Blazor.ChartJS.Common.Axes.Ticks;
using ChartJs.Blazor.ChartJS.Common.Enums;
using ChartJs.Blazor.ChartJS.Common.Properties;
using ChartJs.Blazor.ChartJS.Common.Time;
using ChartJs.Blazor.ChartJS.LineChart;
using shared;
using templates;

namespace manager.client.Pages
{
    [Route("/bestreserves")]
    public class BestReservesPage : Microsoft.AspNetCore.Components.ComponentBase, IDisposable
    {
        /// <summary>
        /// Source of the reserve history that Refresh loads.
        /// </summary>
        [Inject] IManagerRepository repository { get; set; }

        Templates.PageRefresh refresher;
        /// <summary>
        /// Shared with the chart component. Refresh replaces the datasets inside this object rather
        /// than assigning a new config, so the chart keeps the same object and only needs Update.
        /// </summary>
        LineConfig config;
        /// <summary>
        /// Filled by the reference capture during render. Refresh calls Update on it after swapping
        /// the datasets.
        /// </summary>
        ChartJs.Blazor.Charts.ChartJsLineChart chartJs;
        /// <summary>
        /// Y axis that every dataset points at through YAxisID "priceAxes".
        /// </summary>
        LinearCartesianAxis priceAxes;
        /// <summary>
        /// Selected window key, one of "15day", "5day", "1day" or "4hour". Each radio input is
        /// checked when this matches its value.
        /// </summary>
        string period = "5day";
        /// <summary>
        /// Window length that Refresh subtracts from the current time. It is set only by
        /// changePeriod.
        /// </summary>
        TimeSpan periodSpan;
        /// <summary>
        /// RGB triples, one per dataset in history order, repeating from the first when there are
        /// more datasets than colours. Refresh wraps each as "rgba(r,g,b, 1)",
        /// so every entry must be a bare comma-separated triple. The list holds 21 colours.
        /// </summary>
        List<string> colors = new List<string> { "255, 99, 132", "54, 162, 235", "255,153, 51", "102,204,0", "204,0,51",
"153,153,0", "204,0,153", "51,153,102", "153,51,204", "0,153,255", "204,51,0", "153,102,255", "51,102,102",
"51,204,153", "153,204,153", "102,102,51", "51,51,153", "153,0,153", "153,102,102", "255,204,102", "153,102,0"};

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<global::manager.client.Templates.PageTemplate>(0);
            __builder.AddComponentParameter(1, "TitleText", "Резервы валют на бесте");
            __builder.AddAttribute(2, "Actions", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.OpenElement(3, "button");
                __builder2.AddAttribute(4, "class", "btn btn-primary");
                // Reloads with whatever window is currently selected, without changing the period.
                __builder2.AddAttribute(5, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
                Refresh));
                __builder2.AddMarkupContent(6, "Обновить");
                __builder2.CloseElement();
            }
            ));
            __builder.AddAttribute(7, "Content", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.OpenElement(8, "div");
                __builder2.AddAttribute(9, "class", "p-4");
                __builder2.OpenComponent<global::ChartJs.Blazor.Charts.ChartJsLineChart>(10);
                // The config is the object built in initChart, which OnInitialized runs before the
                // first render.
                __builder2.AddComponentParameter(11, "Config", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<LineConfig>(config));
                __builder2.AddComponentParameter(12, "Width", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<int>>(400));
                __builder2.AddComponentParameter(13, "Height", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<int>>(150));
                __builder2.AddComponentReferenceCapture(14, (__value) =>
                {
                    chartJs = (global::ChartJs.Blazor.Charts.ChartJsLineChart)__value;
                }
                );
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(15, "\n            ");
                __builder2.OpenElement(16, "div");
                __builder2.OpenElement(17, "div");
                __builder2.AddAttribute(18, "class", "form-check form-check-inline");
                // The handler sits on the wrapper div, so a click on the input or on its label
                // bubbles up to it. The radio's checked state then comes from period on the next
                // render, not from the browser.
                __builder2.AddAttribute(19, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async () =>
                {

                        await changePeriod("15day", true);
                }
                ));
                __builder2.OpenElement(20, "input");
                __builder2.AddAttribute(21, "class", "form-check-input");
                __builder2.AddAttribute(22, "type", "radio");
                __builder2.AddAttribute(23, "id", "radio4");
                __builder2.AddAttribute(24, "value", "15day");
                __builder2.AddAttribute(25, "checked", period == "15day");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(26, "\n                    ");
                __builder2.AddMarkupContent(27, "<label class=\"form-check-label\" for=\"radio4\">15 дней</label>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(28, "\n                ");
                __builder2.OpenElement(29, "div");
                __builder2.AddAttribute(30, "class", "form-check form-check-inline");
                __builder2.AddAttribute(31, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async () =>
                {

                        await changePeriod("5day", true);
                }
                ));
                __builder2.OpenElement(32, "input");
                __builder2.AddAttribute(33, "class", "form-check-input");
                __builder2.AddAttribute(34, "type", "radio");
                __builder2.AddAttribute(35, "id", "radio1");
                __builder2.AddAttribute(36, "value", "5day");
                __builder2.AddAttribute(37, "checked", period == "5day");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(38, "\n                    ");
                __builder2.AddMarkupContent(39, "<label class=\"form-check-label\" for=\"radio1\">5 дней</label>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(40, "\n                ");
                __builder2.OpenElement(41, "div");
                __builder2.AddAttribute(42, "class", "form-check form-check-inline");
                __builder2.AddAttribute(43, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async () =>
                {

                        await changePeriod("1day", true);
                }
                ));
                __builder2.OpenElement(44, "input");
                __builder2.AddAttribute(45, "class", "form-check-input");
                __builder2.AddAttribute(46, "type", "radio");
                __builder2.AddAttribute(47, "id", "radio2");
                __builder2.AddAttribute(48, "value", "1day");
                __builder2.AddAttribute(49, "checked", period == "1day");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(50, "\n                    ");
                __builder2.AddMarkupContent(51, "<label class=\"form-check-label\" for=\"radio2\">1 день</label>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(52, "\n                ");
                __builder2.OpenElement(53, "div");
                __builder2.AddAttribute(54, "class", "form-check form-check-inline");
                __builder2.AddAttribute(55, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async () =>
                {

                        await changePeriod("4hour", true);
                }
                ));
                __builder2.OpenElement(56, "input");
                __builder2.AddAttribute(57, "class", "form-check-input");
                __builder2.AddAttribute(58, "type", "radio");
                __builder2.AddAttribute(59, "id", "radio3");
                __builder2.AddAttribute(60, "value", "4hour");
                __builder2.AddAttribute(61, "checked", period == "4hour");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(62, "\n                    ");
                __builder2.AddMarkupContent(63, "<label class=\"form-check-label\" for=\"radio3\">4 часа</label>");
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
            }
            ));
            __builder.CloseComponent();
        }
        public void Dispose()
        {
            refresher?.Dispose();
        }


        /// <summary>
        /// initChart has to finish before Refresh, because Refresh writes into
        /// config.Data.Datasets. Wait blocks until it does, and initChart's only await is a
        /// changePeriod call with refresh false.
        /// </summary>
        protected override void OnInitialized()
        {
            initChart().Wait();
            // Starts the first load. Its task is not awaited, so initialization returns while the
            // history request is still pending.
            Refresh();
        }

        /// <summary>
        /// Loads history for the interval from now minus periodSpan up to now and rebuilds every
        /// series. A failure code or any exception is only written to the console, and the chart
        /// keeps its previous data.
        /// </summary>
        public async Task Refresh()
        {
            try
            {
                var currentDate = Time.Now;
                var startDate = currentDate - periodSpan;
                var history = await repository.BestReserveHistory(startDate, currentDate, 75);
                // A nonzero code means failure. Returning here before config is touched leaves the
                // old series on screen.
                if (history.Code != 0)
                {
                    Console.WriteLine("Currency refresh error " + history.Description);
                    return;
                }
                // The full set is built in a local list first, so the config is cleared only once
                // every new dataset is ready.
                List<LineDataset<TimeTuple<decimal>>> datasets = new List<LineDataset<TimeTuple<decimal>>>();
                int index = 0;
                // Each entry's Value pairs a currency (Item1, whose LongName becomes the legend
                // label) with its points (Item2).
                foreach (var c in history.Value)
                {

                    // Background and border share one colour. The index only advances after the
                    // border reads it, so dataset n uses colors[n] for both; past the end of the
                    // list the colours repeat from the start.
                    LineDataset<TimeTuple<decimal>> lineDataset = new LineDataset<TimeTuple<decimal>>
                    {
                        Label = c.Value.Item1.LongName,
                        BackgroundColor = "rgba(" + colors[index % colors.Count] + ", 1)",
                        BorderColor = "rgba(" + colors[index++ % colors.Count] + ",1)",
                        Fill = true,
                        PointRadius = 3,
                        PointBorderWidth = 1,
                        BorderWidth = 1,
                        SteppedLine = SteppedLine.False,
                        YAxisID = "priceAxes"
                    };
                    datasets.Add(lineDataset);
                    // Each point is placed at its TimeEnd on the x axis, with ReservePriceChanges
                    // as the y value.
                    foreach(var d in  c.Value.Item2)
                    {
							lineDataset.Add(new TimeTuple<decimal>(new Moment(d.TimeEnd), d.ReservePriceChanges));
                    }
                }
                // The existing Datasets collection is cleared and refilled rather than replaced,
                // so the config keeps the same collection object.
                config.Data.Datasets.Clear();
                foreach (var ds in datasets)
                {
                    config.Data.Datasets.Add(ds);
                }
                // Update pushes the new series to the chart. StateHasChanged then re-renders the
                // surrounding markup, such as which radio is checked.
                await chartJs.Update();
                StateHasChanged();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }


        /// <summary>
        /// Sets the default five-day window without loading anything, then builds the axes and the
        /// chart config.
        /// </summary>
        private async Task initChart()
        {
            // refresh is false because config does not exist yet at this point, and Refresh would
            // write into it.
            await changePeriod("5day", false);
            // Stacked makes series add on top of one another instead of overlapping, and
            // BeginAtZero anchors the scale at 0.
            priceAxes = new LinearCartesianAxis
            {
                ID = "priceAxes",
                Stacked = true,
                Ticks = new LinearCartesianTicks
                {
                    BeginAtZero = true
                }


            };

            // Tick positions come from the data points themselves, and the linear distribution
            // spaces them in proportion to elapsed time. The tooltip shows times as day.month
            // hour:minute.
            TimeAxis xAxis = new TimeAxis
            {
                Distribution = TimeDistribution.Linear,
                Ticks = new TimeTicks
                {
                    Source = TickSource.Data,
                },
                Time = new TimeOptions
                {
                    Unit = TimeMeasurement.Minute,
                    Round = TimeMeasurement.Minute,
                    TooltipFormat = "DD.MM HH:mm",
                    DisplayFormats = ChartTimeDisplayFormats.DayTime
                }
            };

            // A zero animation duration makes every Update redraw at once. Nearest mode with
            // Intersect off shows a tooltip for the closest point even when the pointer is not on
            // a point.
            config = new LineConfig
            {
                Options = new LineOptions
                {
                    Responsive = true,
                    Scales = new Scales
                    {
                        xAxes = new List<CartesianAxis> { xAxis },
                        yAxes = new List<CartesianAxis> { priceAxes }
                    },
                    Animation = new Animation
                    {
                        Duration = 0
                    },
                    Tooltips = new Tooltips
                    {
                        Mode = ChartJs.Blazor.ChartJS.Common.Enums.InteractionMode.Nearest,
                        Intersect = false
                    }
                },
            };
        }

        /// <summary>
        /// Maps the key to a span, for example "4hour" gives 4 hours, so the window becomes now
        /// minus 4 hours up to now. An unknown key falls back to 5 days, but period keeps the
        /// unknown string, so no radio button is checked.
        /// </summary>
        async Task changePeriod(string newperiod = "5day", bool refresh = true)
        {
            period = newperiod;
            switch (period)
            {
                case "1day":
                    periodSpan = TimeSpan.FromDays(1);
                    break;
                case "4hour":
                    periodSpan = TimeSpan.FromHours(4);
                    break;
                case "15day":
                    periodSpan = TimeSpan.FromDays(15);
                    break;
                default:
                    periodSpan = TimeSpan.FromDays(5);
                    break;


            }
            // initChart passes false here because the config it needs is built only after this
            // call.
            if (refresh)
                await Refresh();
        }


    }


}
