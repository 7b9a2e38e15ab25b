/*
 * Draws an hourly line chart of exchange statistics, with turnover and profit on one value axis
 * and exchange counts on a reversed second axis on the right. initChart builds the config, both
 * value axes and the three datasets once in OnInitialized, so config is set before the first
 * render passes it to ChartJsLineChart, whose reference is captured into chartJs. Refresh fetches
 * the statistics, rescales both axes, replaces every dataset's points in place and calls
 * chartJs.Update. Refresh is public, so other code can also trigger a reload. Any exception thrown
 * during a refresh is only written to the console, and the chart keeps its previous points.
 */
using shared;
using System;
using System.Threading.Tasks;
using Microsoft.JSInterop;
using ChartJs.Blazor.ChartJS.LineChart;
using ChartJs.Blazor.Util;
using ChartJs.Blazor.ChartJS.Common.Time;
using ChartJs.Blazor.ChartJS.Common.Axes;
using ChartJs.Blazor.ChartJS.Common.Enums;
using System.Collections.Generic;
using System.Linq;
using ChartJs.Blazor.ChartJS.Common.Axes.Ticks;
using ChartJs.Blazor.ChartJS.Common;
using Microsoft.AspNetCore.Components;

namespace manager.client.Shared;

public partial class ExchangesChart : ComponentBase
{
    [Inject] IJSRuntime jsRuntime { get; set; }
    [Inject] IManagerRepository repository { get; set; }

    private LineConfig config;
    /// <summary>
    /// Set by the reference capture during rendering and used by Refresh to push changed data to
    /// the chart.
    /// </summary>
    private ChartJs.Blazor.Charts.ChartJsLineChart chartJs;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<ChartJs.Blazor.Charts.ChartJsLineChart>(0);
        __builder.AddComponentParameter(1, "Config", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<ChartJs.Blazor.ChartJS.LineChart.LineConfig>(config));
        // The chart is sized at a fixed 600 by 200.
        __builder.AddComponentParameter(2, "Width", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<int>>(600));
        __builder.AddComponentParameter(3, "Height", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<int>>(200));
        __builder.AddComponentReferenceCapture(4, (__value) => {
            chartJs = (ChartJs.Blazor.Charts.ChartJsLineChart)__value;
        }
        );
        __builder.CloseComponent();
    }

    /// <summary>
    /// The axes are kept as fields because they are the same objects placed in config's scales, so
    /// changing their ticks here changes the chart.
    /// </summary>
    LinearCartesianAxis countsAxes;
    LinearCartesianAxis costsAxes;

    /// <summary>
    /// These are the same dataset instances added to config, so Refresh changes their contents
    /// instead of replacing them.
    /// </summary>
    LineDataset<TimeTuple<int>> costs;
    LineDataset<TimeTuple<int>> profits;
    LineDataset<TimeTuple<int>> counts;

    private ExchangeStatsView Stats { get; set; }

    protected override void OnInitialized()
    {
        initChart();
    }

    protected override async Task OnInitializedAsync()
    {
        await Refresh();
    }

    public async Task Refresh()
    {
        try
        {
            Stats = await repository.GetStatistic();

            // A null result skips the rescale and data update, but StateHasChanged below still
            // runs.
            if (Stats != null)
            {
                // Cost scale is one fifth of maxCost rounded up to a multiple of 50, so five steps
                // cover the peak; maxCost 1234 gives 1234/5 = 246.8, ceiling of 4.936 is 5, so
                // cmax = 250 and the axis runs -250..1250; a zero maxCost still gets one step of 50.
                var cmax = Math.Max(50, (int)(Math.Ceiling(Stats.maxCost / 5 / 50) * 50));
                // The cost axis spans six steps from -cmax to 5·cmax, which puts zero one step
                // above the bottom.
                costsAxes.Ticks.Max = cmax * 5;
                costsAxes.Ticks.Min = -cmax;
                costsAxes.Ticks.StepSize = cmax;

                // Rounds maxCount up to a multiple of 10; 37 gives 40, and 0 gives 10, so min never
                // equals max.
                int maxCount = Math.Max(10, (int)Math.Ceiling(Stats.maxCount / 10.0M) * 10);

                // The counts axis also spans six steps, from -5·maxCount to maxCount. Because it
                // is reversed, maxCount sits at the bottom and zero lies one step above it, on the
                // same line as zero on the cost axis. Costs rise above that line and counts hang
                // below it; with maxCount 40 the axis runs from -200 at the top to 40 at the
                // bottom.
                countsAxes.Ticks.Max = maxCount;
                countsAxes.Ticks.Min = maxCount * -5;
                countsAxes.Ticks.StepSize = maxCount;

                List<TimeTuple<int>> costlist = new List<TimeTuple<int>>();
                List<TimeTuple<int>> profitlist = new List<TimeTuple<int>>();
                List<TimeTuple<int>> countlist = new List<TimeTuple<int>>();

                // Index i is read from stamps, costs, profits and counts together, so the three
                // value arrays must be at least as long as stamps.
                for (int i = 0; i < Stats.stamps.Count(); i++)
                {
                    Moment m = new Moment(Stats.stamps[i]);
                    costlist.Add(new TimeTuple<int>(m, Stats.costs[i]));
                    profitlist.Add(new TimeTuple<int>(m, Stats.profits[i]));
                    countlist.Add(new TimeTuple<int>(m, Stats.counts[i]));
                }

                // Clearing and refilling the existing datasets keeps them registered in config, so
                // Update redraws them with the new points.
                costs.RemoveRange(0, costs.Data.Count);
                costs.AddRange(costlist);

                profits.RemoveRange(0, profits.Data.Count);
                profits.AddRange(profitlist);

                counts.RemoveRange(0, counts.Data.Count);
                counts.AddRange(countlist);

                await chartJs.Update();
            }

            StateHasChanged();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    private void initChart()
    {
        // костыль: по умолчанию min == max, когда не указаны, что приводит к ошибкам в панели стастиики.
        // Потом, когда будет получен список точек от сервера мы правильно установим шкалы
        countsAxes = new LinearCartesianAxis
        {
            ID = "countsAxes",
            Position = Position.Right,
            Ticks = new LinearCartesianTicks { Reverse = true, BeginAtZero = true }
        };

        // This axis has no Position set, so Chart.js places it on its default side.
        costsAxes = new LinearCartesianAxis
        {
            ID = "costsAxes",
            Ticks = new LinearCartesianTicks { BeginAtZero = true }
        };

        // Ticks come from the data points themselves, and times are rounded to whole hours,
        // matching the hourly series.
        TimeAxis timeAxis = new TimeAxis
        {
            Distribution = TimeDistribution.Linear,
            Ticks = new TimeTicks { Source = TickSource.Data },
            Time = new TimeOptions
            {
                Unit = TimeMeasurement.Hour,
                Round = TimeMeasurement.Hour,
                TooltipFormat = "DD.MM.YYYY HH",
                DisplayFormats = ChartTimeDisplayFormats.DayTime
            }
        };

        // PointBackgroundColor is a random color each time the chart is initialized, so point
        // colors differ between loads.
        costs = new LineDataset<TimeTuple<int>>
        {
            Label = "Оборот XDR / час",
            BackgroundColor = "rgba(255, 99, 132, 0.2)",
            BorderColor = "rgba(255,99,132,1)",
            Fill = true,
            PointBackgroundColor = ColorUtil.RandomColorString(),
            BorderWidth = 1,
            PointRadius = 3,
            PointBorderWidth = 1,
            SteppedLine = SteppedLine.False,
            YAxisID = "costsAxes"
        };

        // Profit shares the cost axis, so both money series use the same scale computed in
        // Refresh.
        profits = new LineDataset<TimeTuple<int>>
        {
            Label = "Прибыль XDR / час",
            BackgroundColor = "rgba(54, 162, 235, 0.2)",
            BorderColor = "rgba(54, 162, 235, 1.0)",
            Fill = true,
            PointBackgroundColor = ColorUtil.RandomColorString(),
            BorderWidth = 1,
            PointRadius = 3,
            PointBorderWidth = 1,
            SteppedLine = SteppedLine.False,
            YAxisID = "costsAxes",
        };

        counts = new LineDataset<TimeTuple<int>>
        {
            Label = "Количество обменов / час",
            BackgroundColor = "rgba(255, 206, 86, 0.2)",
            BorderColor = "rgba(255, 206, 86, 1.0)",
            Fill = true,
            PointBackgroundColor = ColorUtil.RandomColorString(),
            BorderWidth = 1,
            PointRadius = 3,
            PointBorderWidth = 1,
            SteppedLine = SteppedLine.False,
            YAxisID = "countsAxes"
        };

        config = new LineConfig
        {
            Options = new LineOptions
            {
                Responsive = true,
                Scales = new Scales
                {
                    xAxes = new List<CartesianAxis> { timeAxis },
                    yAxes = new List<CartesianAxis> { countsAxes, costsAxes }
                }
            }
        };

        // The datasets are registered once here, and Refresh later only changes their data.
        config.Data.Datasets.Add(costs);
        config.Data.Datasets.Add(profits);
        config.Data.Datasets.Add(counts);

    }

}
