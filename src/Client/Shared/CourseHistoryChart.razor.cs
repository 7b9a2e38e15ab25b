/*
 * Draws a currency's history as a Chart.js line chart, with radio buttons above it that choose the
 * time window. OnInitialized calls initChart, which builds the axes, datasets and config once and
 * sets the default five-day span. OnParametersSetAsync and each radio click call Refresh. Refresh
 * fetches the points for the window that ends now and rewrites the shared dataset objects in
 * place, but only when the first or last point or the point count has changed. Price points can be
 * rescaled by a stored display setting. Failures are written to the console, and the chart keeps
 * what it showed before.
 */
using ChartJs.Blazor.ChartJS.Common.Axes.Ticks;
using ChartJs.Blazor.ChartJS.Common.Axes;
using ChartJs.Blazor.ChartJS.Common.Enums;
using ChartJs.Blazor.ChartJS.Common;
using ChartJs.Blazor.ChartJS.LineChart;
using ChartJs.Blazor.ChartJS.Common.Time;
using ChartJs.Blazor.Charts;
using templates;
using ChartJs.Blazor.Util;
using shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace manager.client.Shared;
public class CourseHistoryChart : ComponentBase
{
    [Parameter]
    public CurrencyIds Currency { get; set; }
    [Inject]
    private LocalStorage storage { get; set; }
    [Inject]
    private IManagerRepository repository { get; set; }
    private string period = "5day";
    /// <summary>
    /// Stays null until a fetch returns at least one point, because history is only ever given
    /// non-empty lists, so Last() does not run on an empty list here.
    /// </summary>
    public decimal? LastReaded => history?.Last().Readed;
    private List<CurBalanceFlows> history { get; set; }
    private LineConfig config;
    ChartJsLineChart chartJs;
    private LinearCartesianAxis priceAxes;
    private LinearCartesianAxis balanceAxes;
    LineDataset<TimeTuple<decimal>> prices;
    LineDataset<TimeTuple<decimal>> balances;
    LineDataset<TimeTuple<decimal>> readed;
    LineDataset<TimeTuple<decimal>> inamount;
    LineDataset<TimeTuple<decimal>> outamount;

    TimeSpan periodSpan;
    private bool inverted;

    /// <summary>
    /// Each entry holds the period passed to changePeriod, the input id that the label's for
    /// attribute points to, and the text shown; radios render in array order.
    /// </summary>
    private static readonly (string Value, string Id, string Label)[] periodOptions =
    {
        ("15day", "radio4", "15 дней"),
        ("5day", "radio1", "5 дней"),
        ("1day", "radio2", "1 день"),
        ("4hour", "radio3", "4 часа"),
    };

    /// <summary>
    /// Renders the chart first and captures its reference into chartJs, then one inline radio
    /// wrapper per period option; checked comes from period, so the next render marks the chosen
    /// option.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ChartJsLineChart>(0);
        builder.AddComponentParameter(1, "Config", config);
        builder.AddComponentParameter(2, "Width", 400);
        builder.AddComponentParameter(3, "Height", 200);
        builder.AddComponentReferenceCapture(4, value => chartJs = (ChartJsLineChart)value);
        builder.CloseComponent();
        builder.OpenElement(5, "div");
        // The sequence numbers 6 to 15 repeat on every pass of this loop, so Blazor matches the
        // wrappers by their position.
        foreach (var (value, id, label) in periodOptions)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "form-check form-check-inline");
            // The lambda captures this iteration's value, so each wrapper passes its own period to
            // changePeriod.
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => changePeriod(value, true)));
            builder.OpenElement(9, "input");
            builder.AddAttribute(10, "class", "form-check-input");
            builder.AddAttribute(11, "type", "radio");
            builder.AddAttribute(12, "id", id);
            builder.AddAttribute(13, "value", value);
            builder.AddAttribute(14, "checked", period == value);
            builder.CloseElement();
            builder.AddMarkupContent(15, $"<label class=\"form-check-label\" for=\"{id}\">{label}</label>");
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// initChart is not awaited here, but changePeriod with refresh false completes without
    /// awaiting, so initChart runs to the end at once and config exists before the first render.
    /// </summary>
    protected override void OnInitialized()
    {
        initChart();
    }
    protected override async Task OnParametersSetAsync()
    {
        await Refresh();
    }
    public async Task Refresh()
    {

        try
        {
            // CurrencyIds.None skips the fetch entirely and leaves the current chart untouched.
            if (Currency != CurrencyIds.None)
            {
                var now = Time.Now;
                var before = now - periodSpan;
                var res = await repository.CurrencyHistory(Currency, before, now, 75);
                // Any non-zero Code counts as a failure: the description is logged and the
                // displayed data is kept.
                if (res.Code != 0)
                {
                    Console.WriteLine($"Currency refresh error {res.Description}");
                    return;
                }
                var existsPointCount = history?.Count ?? 0;
                var newPointCount = res.Value.Count;
                // Redraws only for non-empty results that differ in count or in the TimeEnd of the
                // first or last point. For example, 75 points ending 12:00 replaced by 75 ending
                // 12:05 redraws, but the same count with the same end times is skipped even if the
                // values in between changed. When history is null the count is 0, which differs
                // from any non-zero count, so history is never indexed while it is null.
                if (newPointCount != 0 && (existsPointCount != newPointCount || history[0].TimeEnd != res.Value[0].TimeEnd || history[existsPointCount - 1].TimeEnd != res.Value[newPointCount - 1].TimeEnd))
                {
                    history = res.Value;
                    List<TimeTuple<decimal>> pricesTuples = new List<TimeTuple<decimal>>();
                    List<TimeTuple<decimal>> balancesTuples = new List<TimeTuple<decimal>>();
                    List<TimeTuple<decimal>> inamountTuples = new List<TimeTuple<decimal>>();
                    List<TimeTuple<decimal>> outamountTuples = new List<TimeTuple<decimal>>();

                    // Decided from the first raw price, before any display scaling below.
                    inverted = history[0].Price < 0.7m;

                    for (int i = 0; i < newPointCount; i++)
                    {
                        var dt = new Moment(history[i].TimeEnd);
                        var price = history[i].Price;
                        // A null Settings makes the lifted comparison false, so prices stay raw.
                        // With the setting at 2, a price of 10 becomes 5 and a price of 0.5
                        // becomes 4. A price of exactly 0.7 takes the second branch: 2 / 0.7 ≈
                        // 2.857. Zero and negative prices stay unchanged.
                        if (storage.Settings?.DisplayBaseCurrencyPrice > 0)
                        {
                            if (price > 0.7m)
                            {
                                price = price / (decimal)storage.Settings.DisplayBaseCurrencyPrice;
                            }
                            else if (price > 0)
                            {
                                price = (decimal)storage.Settings.DisplayBaseCurrencyPrice / price;
                            }
                        }
                        pricesTuples.Add(new(dt, price));
                        balancesTuples.Add(new(dt, history[i].Balance));
                        inamountTuples.Add(new(dt, history[i].InAmount));
                        outamountTuples.Add(new(dt, history[i].OutAmount));
                    }
                    // Reverses the right-hand price axis whenever the first raw price was below
                    // 0.7, and resets it otherwise, so a later non-inverted result undoes an
                    // earlier reversal.
                    if (priceAxes?.Ticks != null)
                    {
                        if (inverted)
                        {
                            priceAxes.Ticks.Reverse = true;
                        }
                        else
                        {
                            priceAxes.Ticks.Reverse = false;
                        }
                    }
                    // The config holds these exact dataset instances, so they are cleared and
                    // refilled in place. Update then sends the new data to the chart, and
                    // StateHasChanged re-renders the radios.
                    prices.RemoveRange(0, prices.Data.Count);
                    prices.AddRange(pricesTuples);
                    balances.RemoveRange(0, balances.Data.Count);
                    balances.AddRange(balancesTuples);
                    inamount.RemoveRange(0, inamount.Data.Count);
                    inamount.AddRange(inamountTuples);
                    outamount.RemoveRange(0, outamount.Data.Count);
                    outamount.AddRange(outamountTuples);
                    await chartJs.Update();
                    StateHasChanged();
                }
            }
        }
        catch (Exception ex)
        {
            // Only the message is logged, so a failed refresh leaves the previous chart and
            // history as they were.
            Console.WriteLine(ex.Message);
        }
    }
    /// <summary>
    /// Builds both y axes, the time axis, the datasets and the config that BuildRenderTree passes
    /// to the chart. Refresh later refills the datasets made here.
    /// </summary>
    async Task initChart()
    {
        // Passing refresh false sets period and periodSpan without fetching, since the datasets
        // that Refresh fills are not created until the lines below.
        await changePeriod("5day", false);
        priceAxes = new LinearCartesianAxis
        {
            ID = "priceAxes",
            Position = Position.Right,
            Ticks = new LinearCartesianTicks { BeginAtZero = false },
        };
        balanceAxes = new LinearCartesianAxis
        {
            ID = "balanceAxes",
            Ticks = new LinearCartesianTicks { BeginAtZero = true },
        };
        // Ticks come from the data points themselves on a linear time scale, rounded to minutes,
        // with tooltips shown as day.month hour:minute.
        var hAxes = new TimeAxis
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
        // YAxisID must match an axis ID in the config: prices use the right-hand priceAxes and
        // every other dataset uses balanceAxes. Each point colour is random per component
        // instance.
        prices =
            new LineDataset<TimeTuple<decimal>>
            {
                Label = "Оценка",
                BackgroundColor = "rgba(255, 99, 132, 0.2)",
                BorderColor = "rgba(255,99,132,1)",
                Fill = false,
                PointBackgroundColor = ColorUtil.RandomColorString(),
                BorderWidth = 1,
                PointRadius = 3,
                PointBorderWidth = 1,
                SteppedLine = SteppedLine.False,
                YAxisID = "priceAxes"
            };
        balances = new LineDataset<TimeTuple<decimal>>
        {
            Label = "Баланс",
            BackgroundColor = "rgba(54, 162, 235, 0.2)",
            BorderColor = "rgba(54, 162, 235, 1.0)",
            Fill = true,
            PointBackgroundColor = ColorUtil.RandomColorString(),
            BorderWidth = 1,
            PointRadius = 3,
            PointBorderWidth = 1,
            SteppedLine = SteppedLine.False,
            YAxisID = "balanceAxes"
        };

        readed = new LineDataset<TimeTuple<decimal>>
        {
            Label = "Загруженный",
            BackgroundColor = "rgba(255, 206, 86, 0.2)",
            BorderColor = "rgba(255, 206, 86, 1.0)",
            Fill = true,
            PointBackgroundColor = ColorUtil.RandomColorString(),
            BorderWidth = 1,
            PointRadius = 3,
            PointBorderWidth = 1,
            SteppedLine = SteppedLine.False,
            YAxisID = "balanceAxes"
        };
        inamount = new LineDataset<TimeTuple<decimal>>
        {
            Label = "Приход",
            BorderColor = "rgba(255, 206, 86, 1.0)",
            Fill = false,
            BorderWidth = 1,
            PointRadius = 3,
            PointBorderWidth = 1,
            SteppedLine = SteppedLine.False,
            YAxisID = "balanceAxes"
        };
        outamount = new LineDataset<TimeTuple<decimal>>
        {
            Label = "Расход",
            BorderColor = "rgba(0, 204, 0, 1.0)",
            Fill = false,
            BorderWidth = 1,
            PointRadius = 3,
            PointBorderWidth = 1,
            SteppedLine = SteppedLine.False,
            YAxisID = "balanceAxes"
        };

        // Both y axes are listed here, so the dataset YAxisID strings resolve against priceAxes
        // and balanceAxes.
        config = new LineConfig
        {
            Options = new LineOptions
            {
                Responsive = true,
                Scales = new Scales
                {
                    xAxes = new List<CartesianAxis>
                            {
                                hAxes
                            },
                    yAxes = new List<CartesianAxis>
                            {
                                priceAxes,
                                balanceAxes
                            }
                }
            }
        };
        // Datasets are added in the order prices, balances, inamount, outamount, and Refresh
        // rewrites these same objects.
        config.Data.Datasets.Add(prices);
        config.Data.Datasets.Add(balances);
        config.Data.Datasets.Add(inamount);
        config.Data.Datasets.Add(outamount);

    }
    /// <summary>
    /// Any unknown period string falls through to the five-day span; click handlers pass refresh
    /// true so the chart reloads for the new window.
    /// </summary>
    private async Task changePeriod(string newperiod = "5day", bool refresh = true)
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
            case "5day":
            default:
                periodSpan = TimeSpan.FromDays(5);
                break;

        }
        if (refresh)
        {
            await Refresh();
        }
    }
}
