/*
 * Renders a card describing one currency from the Currency parameter. While that parameter or the
 * currency inside it is null, only the Loading component is shown. Otherwise a flush list shows
 * rows for the pay system, type and fiat analog, the four names, the reserves, the rounding
 * digits, the estimated rates and a chart. Reserve and rate amounts are formatted through Money
 * and MoneyHtml.Html, and rates first pass through the injected storage's DisplaySum. The
 * CurrencyChart child is captured into currencyChart during rendering, and a later render reads
 * its LastReaded value, so the read reserve entry never appears on the first render.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using shared;
using shared.client;
using templates;

namespace manager.client.Shared
{
    public class CurrencyInfo : ComponentBase,IDisposable
    {
        /// <summary>
        /// Shared by the five data rows; the chart row at the bottom sets its own class without
        /// d-flex, so changing this string leaves that row alone.
        /// </summary>
        private const string RowClass = "list-group-item d-flex justify-content-between lh-condensed";

        /// <summary>
        /// Sequence numbers are fixed constants that the renderer uses to match frames between
        /// renders. They must stay unique and rising within this method, which is why the loading
        /// branch takes 4 and the detail branch starts at 5. New markup needs numbers that fit into
        /// the existing order.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card-body d-flex");
            // The null-conditional folds two cases into one: a null Currency parameter and a
            // CurInfo whose Currency is still null both lead to the loading view.
            var currency = Currency?.Currency;
            if (currency is null)
            {
                builder.OpenComponent<Loading>(4);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(5, "ul");
                builder.AddAttribute(6, "class", "list-group list-group-flush col-sm");

                builder.OpenElement(7, "li");
                builder.AddAttribute(8, "class", RowClass);
                // The first row places each heading beside its value, and d-flex with
                // justify-content-between spreads these pairs across the row.
                builder.AddMarkupContent(9, "<div><h6>Платежка</h6></div>\n");
                builder.OpenElement(10, "strong");
                builder.AddContent(11, currency.PaySystem.LongName);
                builder.CloseElement();
                builder.AddMarkupContent(12, "\n");
                builder.AddMarkupContent(13, "<div><h6>Тип</h6></div>\n");
                builder.OpenElement(14, "strong");
                builder.AddContent(15, currency.Type.ToString());
                builder.CloseElement();
                // The analog pair is added only when FiatAnalog exists; leaving sequence numbers
                // 16 to 18 unused in some renders is allowed, since the diff handles frames that
                // appear in one render and not another.
                if (currency.FiatAnalog is not null)
                {
                    builder.AddMarkupContent(16, "<div><h6>Аналог</h6></div>\n");
                    builder.OpenElement(17, "strong");
                    builder.AddContent(18, currency.FiatAnalog.SmallName);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(19, "\n");

                builder.OpenElement(20, "li");
                builder.AddAttribute(21, "class", RowClass);
                builder.AddMarkupContent(22, "<div><h6>Наименование</h6></div>\n");
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "text-center");
                builder.OpenElement(25, "strong");
                builder.AddContent(26, currency.SmallName);
                builder.CloseElement();
                // Each name block stacks the value over a muted caption with a line break, and the
                // same shape repeats for SmallName, Name, LongName and AdminName.
                builder.AddMarkupContent(27, "\n<br>");
                builder.AddMarkupContent(28, "<small class=\"text-muted\">Краткое</small>");
                builder.CloseElement();
                builder.AddMarkupContent(29, "\n");
                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "text-center");
                builder.OpenElement(32, "strong");
                builder.AddContent(33, currency.Name);
                builder.CloseElement();
                builder.AddMarkupContent(34, "\n<br>");
                builder.AddMarkupContent(35, "<small class=\"text-muted\">Полное</small>");
                builder.CloseElement();
                builder.AddMarkupContent(36, "\n");
                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "class", "text-center");
                builder.OpenElement(39, "strong");
                builder.AddContent(40, currency.LongName);
                builder.CloseElement();
                builder.AddMarkupContent(41, "\n<br>");
                builder.AddMarkupContent(42, "<small class=\"text-muted\">Длинное</small>");
                builder.CloseElement();
                builder.AddMarkupContent(43, "\n");
                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "text-center");
                builder.OpenElement(46, "strong");
                builder.AddContent(47, currency.AdminName);
                builder.CloseElement();
                builder.AddMarkupContent(48, "\n<br>");
                builder.AddMarkupContent(49, "<small class=\"text-muted\">Админ</small>");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(50, "\n");

                builder.OpenElement(51, "li");
                builder.AddAttribute(52, "class", RowClass);
                builder.AddMarkupContent(53, "<div><h6>Прием</h6></div>\n");
                builder.OpenElement(54, "span");
                // Reserve amounts come from the outer CurInfo while the inner currency supplies
                // the unit, so each Money pairs an amount from one object with the currency of the
                // other; all three reserves use the Pay format variant.
                builder.AddContent(55, MoneyHtml.Html(new Money(Currency.ReserveReceive, currency), MoneyFormatVariants.Pay, true));
                builder.CloseElement();
                builder.AddMarkupContent(56, "\n");
                builder.AddMarkupContent(57, "<div><h6>Отдача</h6></div>\n");
                builder.OpenElement(58, "span");
                builder.AddContent(59, MoneyHtml.Html(new Money(Currency.ReserveSend, currency), MoneyFormatVariants.Pay, true));
                builder.CloseElement();
                builder.AddMarkupContent(60, "\n");
                builder.AddMarkupContent(61, "<div><h6>Всего</h6></div>\n");
                builder.OpenElement(62, "span");
                builder.AddContent(63, MoneyHtml.Html(new Money(Currency.ReserveAll, currency), MoneyFormatVariants.Pay, true));
                builder.CloseElement();
                // currencyChart stays null until the chart below has been rendered and captured,
                // and LastReaded may be empty; comparing with true turns both cases into false.
                // Capturing the reference does not re-render this component, so the entry appears
                // only when a later render happens for another reason.
                if (currencyChart?.LastReaded.HasValue == true)
                {
                    builder.AddMarkupContent(64, "<div><h6>Считанный</h6></div>\n");
                    builder.OpenElement(65, "span");
                    builder.AddContent(66, MoneyHtml.Html(new Money(currencyChart.LastReaded.Value, currency), MoneyFormatVariants.Pay, true));
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(67, "\n");

                builder.OpenElement(68, "li");
                builder.AddAttribute(69, "class", RowClass);
                // Both rounding figures are written as raw numbers; PayRoundDecimal is also what
                // CurrencyStreams turns into its fixed-point format for sums.
                builder.AddMarkupContent(70, "<div><h6>Округление</h6>\n<small class=\"text-muted\">Значимых знаков после запятой</small></div>\n");
                builder.OpenElement(71, "div");
                builder.AddAttribute(72, "class", "text-center");
                builder.OpenElement(73, "strong");
                builder.AddContent(74, currency.PayRoundDecimal);
                builder.CloseElement();
                builder.AddMarkupContent(75, "\n<br>");
                builder.AddMarkupContent(76, "<small class=\"text-muted\">в платежах</small>");
                builder.CloseElement();
                builder.AddMarkupContent(77, "\n");
                builder.OpenElement(78, "div");
                builder.AddAttribute(79, "class", "text-center");
                builder.OpenElement(80, "strong");
                builder.AddContent(81, currency.RoundDecimal);
                builder.CloseElement();
                builder.AddMarkupContent(82, "\n<br>");
                builder.AddMarkupContent(83, "<small class=\"text-muted\">в расчетах курса</small>");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(84, "\n");

                builder.OpenElement(85, "li");
                builder.AddAttribute(86, "class", RowClass);
                builder.AddMarkupContent(87, "<div class=\"text-center\"><h6>Оценочный курс</h6></div>\n");
                builder.OpenElement(88, "div");
                builder.AddAttribute(89, "class", "text-center");
                builder.OpenElement(90, "strong");
                // A missing HistoryPrice becomes 0 through GetValueOrDefault, so an unknown rate
                // shows as zero rather than being hidden. The amount and PriceCurrency go through
                // storage.DisplaySum before Calculation formatting.
                builder.AddContent(91, MoneyHtml.Html(storage.DisplaySum(Currency.HistoryPrice.GetValueOrDefault(), Currency.PriceCurrency), MoneyFormatVariants.Calculation, true));
                builder.CloseElement();
                builder.AddMarkupContent(92, "\n<br>");
                builder.AddMarkupContent(93, "<small class=\"text-muted\">Себестоимость</small>");
                builder.CloseElement();
                builder.AddMarkupContent(94, "\n");
                builder.OpenElement(95, "div");
                builder.OpenElement(96, "strong");
                // The current rate takes the same path as the cost rate but uses Price, with the
                // same zero substitution when it is null.
                builder.AddContent(97, MoneyHtml.Html(storage.DisplaySum(Currency.Price.GetValueOrDefault(), Currency.PriceCurrency), MoneyFormatVariants.Calculation, true));
                builder.CloseElement();
                builder.AddMarkupContent(98, "\n<br>");
                builder.AddMarkupContent(99, "<small class=\"text-muted\">Текущий</small>");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(100, "\n");

                builder.OpenElement(101, "li");
                builder.AddAttribute(102, "class", "list-group-item justify-content-between lh-condensed align-items-stretch");
                builder.OpenComponent<CurrencyChart>(103);
                // Inside this branch Currency.Currency is non-null, so the chart always receives
                // the ID of the currency being shown.
                builder.AddComponentParameter(104, "Currency", Currency?.Currency?.ID ?? default(CurrencyIds));
                // Stores the child instance once it renders. This is the only place currencyChart
                // is set, and the reserve row's LastReaded check depends on it.
                builder.AddComponentReferenceCapture(105, value => currencyChart = (CurrencyChart)value);
                builder.CloseComponent();
                builder.CloseElement();
                // Closes the ul; the two closes after the branch belong to card-body and card,
                // which both branches share.
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Each parameter update from the parent re-renders the card, rebuilding every row from the
        /// new CurInfo.
        /// </summary>
        [Parameter]
        public CurInfo Currency { get; set; }

        /// <summary>
        /// Set only by the reference capture during rendering, so it is null on the first pass
        /// through BuildRenderTree.
        /// </summary>
        private CurrencyChart currencyChart { get; set; }

        /// <summary>
        /// Nothing to release: the class subscribes to no events and holds no handles of its own.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Supplies DisplaySum, which prepares both estimated rate amounts for formatting.
        /// </summary>
        [Inject]
        LocalStorage storage { get; set; }

        [Inject]
        IManagerRepository repository { get; set; }
    }
}
