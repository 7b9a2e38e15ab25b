/*
 * Renders a Blazor line chart of one currency's price estimate, balance, incoming and outgoing
 * amounts over a time window the user picks, followed by a row of radio options for that window.
 * On initialization the chart configuration, axes and four datasets are built once and kept in
 * fields. Later refreshes only replace the points inside those same dataset objects and ask the
 * chart to redraw. Each refresh requests history from the repository for the span ending now,
 * skips stale or failed replies, and rebuilds points only when the returned series differs in
 * length or in its first or last end time. Picking a period updates the span and triggers a
 * refresh.
 */
using ChartJs.Blazor.ChartJS;
using ChartJs.Blazor.ChartJS.Common.Axes;
using ChartJs.Blazor.ChartJS.Common.Axes.Ticks;
using ChartJs.Blazor.ChartJS.Common.Enums;
using ChartJs.Blazor.ChartJS.Common.Time;
using ChartJs.Blazor.ChartJS.LineChart;
using ChartJs.Blazor.Charts;
using ChartJs.Blazor.Util;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using templates;

namespace manager.client.Shared
{

    /// <summary>
    /// График балансов и входящих исходящих по валюте
    /// </summary>
    public class CurrencyChart : ComponentBase
    {

        [Parameter]
        public CurrencyIds Currency { get; set; }

        [Inject]
        LocalStorage storage { get; set; }

        [Inject]
        IManagerRepository repository { get; set; }

        /// <summary>
        /// Key of the selected period. changePeriod maps it to periodSpan, and the radio options
        /// compare against it to set their checked state.
        /// </summary>
        private string period = "5day";
        private LineConfig config;
        private ChartJsLineChart chartJs;
        private TimeSpan periodSpan;
        private LinearCartesianAxis priceAxes;
        private LinearCartesianAxis balanceAxes;
        private LineDataset<TimeTuple<decimal>> prices;
        private LineDataset<TimeTuple<decimal>> balances;
        private LineDataset<TimeTuple<decimal>> readed;
        private LineDataset<TimeTuple<decimal>> inamount;
        private LineDataset<TimeTuple<decimal>> outamount;
        /// <summary>
        /// Set on each accepted refresh from the first raw price of the history; when true the
        /// price axis is drawn reversed.
        /// </summary>
        private bool inverted = false;

        /// <summary>
        /// Последний загруженный баланс
        /// </summary>
        public decimal? LastReaded => history?.Last().Readed;
        /// <summary>
        /// Only ever assigned a non-empty list, so once it is non-null the Last() call in
        /// LastReaded has an item to read. It stays null until the first accepted reply.
        /// </summary>
        private List<CurBalanceFlows> history { get; set; }
        

        #region Разметка

        /// <summary>
        /// The chart is rendered first, then the period row. Sequences 7 to 13 each open a region
        /// in periodOption, so the numbers inside each option restart at zero without clashing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ChartJsLineChart>(0);
            builder.AddAttribute(1, "Config", config);
            builder.AddAttribute(2, "Width", 400);
            builder.AddAttribute(3, "Height", 200);
            // Stores the rendered chart component in chartJs, which Refresh uses to push updated
            // data to the chart.
            builder.AddComponentReferenceCapture(4, value => chartJs = (ChartJsLineChart)value);
            builder.CloseComponent();
            builder.AddMarkupContent(5, "\n");
            builder.OpenElement(6, "div");
            periodOption(builder, 7, "radio4", "15day", "15 дней");
            periodOption(builder, 8, "radio1", "5day", "5 дней");
            periodOption(builder, 9, "radio2", "1day", "1 день");
            periodOption(builder, 10, "radio3", "8hour", "8 часов");
            periodOption(builder, 11, "radio7", "4hour", "4 часа");
            periodOption(builder, 12, "radio5", "1hour", "1 час");
            periodOption(builder, 13, "radio6", "30min", "30 мин");
            builder.CloseElement();
        }

        /// <summary>
        /// Переключатель периода
        /// </summary>
        private void periodOption(RenderTreeBuilder builder, int sequence, string id, string value, string label)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-check form-check-inline");
            // Clicking anywhere in the wrapper switches to this option's period and reloads at
            // once; the closure captures this option's own value.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => changePeriod(value, true)));
            builder.OpenElement(3, "input");
            builder.AddAttribute(4, "class", "form-check-input");
            builder.AddAttribute(5, "type", "radio");
            builder.AddAttribute(6, "id", id);
            builder.AddAttribute(7, "value", value);
            // The checked state is derived from period, so the StateHasChanged call after a
            // refresh moves the selection.
            builder.AddAttribute(8, "checked", period == value);
            builder.CloseElement();
            builder.AddMarkupContent(9, "\n        ");
            builder.OpenElement(10, "label");
            builder.AddAttribute(11, "class", "form-check-label");
            builder.AddAttribute(12, "for", id);
            builder.AddContent(13, label);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(14, "\n    ");
            builder.CloseRegion();
        }

        #endregion
        #region Построение

        protected override void OnInitialized()
        {
            // initChart is not awaited, but its only await is on changePeriod with refresh off,
            // which never reaches an await. The whole setup therefore finishes synchronously, and
            // config exists before the first render.
            initChart();
        }

        /// <summary>
        /// Every parameter set, including a change of Currency, reloads the history for the current
        /// period.
        /// </summary>
        protected override async Task OnParametersSetAsync() { await Refresh(); }

        /// <summary>
        /// Периодическое обновление
        /// </summary>
        public async Task Refresh()
        {
            try
            {
                // With no currency selected nothing is requested, and the chart keeps its current
                // points.
                if (Currency != CurrencyIds.none)
                {
                    var now = Time.Now;
                    var start = now - periodSpan;
                    // Requests the window that ends now; with the default span it starts five days
                    // before now.
                    var res = await repository.CurrencyHistory(Currency, start, now, 75);
                    // A reply for a period the user has since left is dropped, so an older request
                    // finishing last cannot replace the selected period's data.
                    if (now - start != periodSpan)
                        return;
                    // A nonzero code marks a failed reply. It is logged and the displayed data
                    // stays as it was.
                    if (res.Code != 0)
                    {
                        Console.WriteLine($"Currency refresh error {res.Description}");
                        return;
                    }

                    var existsPointCount = history?.Count ?? 0; var newPointCount = res.Value.Count;
                    // Points are rebuilt only for a non-empty reply that differs from the held
                    // history in count, first end time or last end time. Example: 75 held points
                    // ending 10:00 and a reply of 75 points ending 10:05 cause a rebuild; the same
                    // count and the same ends are skipped. When history is null the count test is
                    // already true, so history[0] is never read.
                    if (newPointCount != 0 && (existsPointCount != newPointCount || (history[0].TimeEnd != res.Value[0].TimeEnd || history[existsPointCount - 1].TimeEnd != res.Value[newPointCount - 1].TimeEnd)))
                    {
                        history = res.Value;
                        var prices = new List<TimeTuple<decimal>>();
                        var balances = new List<TimeTuple<decimal>>();
                        var amounts_in = new List<TimeTuple<decimal>>();
                        var amounts_out = new List<TimeTuple<decimal>>();
                        // Decided from the first raw price, before any conversion, and applied to
                        // the whole series.
                        inverted = history[0].Price < 0.7m;
                        for (int i = 0; i < newPointCount; i++)
                        {
                            var dt = new Moment(history[i].TimeEnd);
                            var price = history[i].Price;
                            // When a positive base price is set, prices above 0.7 are divided by
                            // it and positive prices up to 0.7 become base over price. Example
                            // with base 90: 180 becomes 2 and 0.5 becomes 180. Zero or negative
                            // prices, and every price when no base is set, pass through unchanged.
                            if (storage.Settings?.DisplayBaseCurrencyPrice > 0m)
                            {
                                if (price > 0.7m)
                                {
                                    price = price / storage.Settings.DisplayBaseCurrencyPrice!.Value;
                                }
                                else
                                {
                                    if (price > 0m)
                                        price = storage.Settings.DisplayBaseCurrencyPrice!.Value / price;
                                }
                            }
                            prices.Add(new(dt, price));
                            balances.Add(new(dt, history[i].Balance));
                            amounts_in.Add(new(dt, history[i].InAmount));
                            amounts_out.Add(new(dt, history[i].OutAmount));
                        }
                        // Skipped when the price axis or its ticks have not been built.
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

                        // Points are replaced inside the dataset objects already registered in
                        // config rather than swapping in new datasets, so the chart configuration
                        // keeps pointing at the same objects.
                        this.prices.RemoveRange(0, this.prices.Data.Count);
                        this.prices.AddRange(prices);
                        this.balances.RemoveRange(0, this.balances.Data.Count);
                        this.balances.AddRange(balances);
                        this.inamount.RemoveRange(0, this.inamount.Data.Count);
                        this.inamount.AddRange(amounts_in);
                        this.outamount.RemoveRange(0, this.outamount.Data.Count);
                        this.outamount.AddRange(amounts_out);

                        // Pushes the changed data to the rendered chart, then re-renders the
                        // component so the radio row reflects the current period.
                        await chartJs.Update();
                        StateHasChanged();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the request or the chart update is only logged by its message;
                // the previous points stay displayed.
                Console.WriteLine(ex.Message);
            }
            
        }


        /// <summary>
        /// Построение графика
        /// </summary>
        async Task initChart()
        {
            // Sets period and span to the five-day default without requesting data; the first load
            // comes from OnParametersSetAsync.
            await changePeriod("5day", false);

            // These IDs must match the YAxisID values of the datasets below. Price sits on the
            // right and does not start from zero, while balance and flows share the other axis,
            // which starts at zero.
            priceAxes = new()
            {
                ID = "priceAxes",
                Position = Position.Right,
                Ticks = new LinearCartesianTicks { BeginAtZero = false }
            };


            balanceAxes = new()
            {
                ID = "balanceAxes",
                Ticks = new LinearCartesianTicks { BeginAtZero = true }
            };



            // Ticks are taken from the data points themselves, with minute resolution and
            // day-and-time labels.
            var xAxis = new TimeAxis
            {
                Distribution = TimeDistribution.Linear,
                Ticks = new TimeTicks { Source = TickSource.Data },
                Time = new TimeOptions
                {
                    Unit = TimeMeasurement.Minute,
                    Round = TimeMeasurement.Minute,
                    TooltipFormat = "DD.MM HH:mm",
                    DisplayFormats = ChartTimeDisplayFormats.DayTime
                },

            };

            prices = new LineDataset<TimeTuple<decimal>>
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
                Fill = false,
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

            config = new LineConfig
            {
                Options = new LineOptions
                {
                    Responsive = true,
                    Scales = new Scales
                    {
                        xAxes = new List<CartesianAxis> { xAxis },
                        yAxes = new List<CartesianAxis> { priceAxes, balanceAxes }
                    }
                }
            };

            // Datasets are added in the order price, balance, incoming, outgoing, and Refresh
            // fills each one through these same field references.
            config.Data.Datasets.Add(prices);
            config.Data.Datasets.Add(balances);
            config.Data.Datasets.Add(inamount);
            config.Data.Datasets.Add(outamount);
        }

        #endregion
        #region Управление

        private async Task changePeriod(string newperiod = "5day", bool refresh = true)
        {
            period = newperiod;
            // Unknown keys, and "5day" itself, fall to the default five-day span.
            switch (period)
            {
                case "1day":
                    periodSpan = TimeSpan.FromDays(1);
                    break;
                case "30min":
                    periodSpan = TimeSpan.FromMinutes(30);
                    break;
                case "1hour":
                    periodSpan = TimeSpan.FromHours(1);
                    break;
                case "4hour":
                    periodSpan = TimeSpan.FromHours(4);
                    break;
                case "8hour":
                    periodSpan = TimeSpan.FromHours(8);
                    break;
                case "15day":
                    periodSpan = TimeSpan.FromDays(15);
                    break;
                default:
                    periodSpan = TimeSpan.FromDays(5);
                    break;
            }
            // With refresh false only period and span change. Clicks pass true to reload at once,
            // and Refresh then drops any pending reply for the old span.
            if (refresh)
                await Refresh();
        }

        #endregion
    }
}
