/*
 * Shows how the cost price of one currency is calculated. A left card compares the reserve at the
 * last profit calculation with the current reserve and shows the reserve's cost, the current rate,
 * the cost price and a chart. A right-hand table lists the purchase lines with totals.
 * OnInitializedAsync loads storage settings if they are missing, parses idstr, then loads currency
 * info and the price history in sequence. The card waits for the history, the info's currency and
 * the display base currency, and the table waits for the history and the info. Prices are divided
 * by the display base currency's price, and values below 1 are shown inverted as "1 base = x
 * currency".
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using shared;

namespace manager.client.Pages;

[Route("/pricehistory/{idstr}")]
public class CurrencyPriceHistoryPage : ComponentBase, IDisposable
{
	[Parameter]
	public string? idstr { get; set; }

	/// <summary>
	/// Set from idstr in OnInitializedAsync; a value of None skips every request, so both panes
	/// stay on Loading.
	/// </summary>
	CurrencyIds id = CurrencyIds.None;

	[Inject]
	IManagerRepository repository { get; set; } = null!;
	[Inject]
	LocalStorage storage { get; set; } = null!;

	CurrencyPriceHistory? history;

	CurInfo? info;

	/// <summary>
	/// Assigned by the reference capture when the chart is rendered inside the card.
	/// </summary>
	private Shared.CurrencyChart currencyChart { get; set; } = null!;

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<Templates.PageTemplate>(0);
		builder.AddComponentParameter(1, "TitleText", "Расчет себестоимости валюты " + info?.Currency?.AdminName);
		builder.AddAttribute(2, "Content", new RenderFragment(renderContent));
		builder.CloseComponent();
	}

	void renderContent(RenderTreeBuilder builder)
	{
		builder.OpenElement(3, "div");
		builder.AddAttribute(4, "class", "row pr-3 pb-3 d-flex flex-fill");
		builder.OpenElement(5, "div");
		builder.AddAttribute(6, "class", "card col-sm-6 px-0 d-flex");
		builder.OpenElement(7, "div");
		builder.AddAttribute(8, "class", "card-body d-flex");
		// All three values must be present before the card is drawn; the table below has its own,
		// shorter check and can show rows while the card still shows Loading.
		if (history == null || info?.Currency == null || storage?.Settings?.DisplayBaseCurrency == null)
		{
			builder.OpenComponent<Shared.Loading>(9);
			builder.CloseComponent();
		}
		else
		{
			var basePrice = storage.Settings.DisplayBaseCurrencyPrice;
			// rate is the base currency price only when that price is a positive number and the
			// info's price currency differs from the display base currency. A null price makes the
			// lifted comparison false, so rate is 1. Example: basePrice 90 with a different price
			// currency gives rate 90, and an info.Price of 180 then gives currentPrice 2.
			decimal rate = basePrice > 0 && info.PriceCurrency?.ID != storage.Settings.DisplayBaseCurrency?.ID ? basePrice.Value : 1;
			// A missing price becomes 0, which later takes the direct branch and so avoids the 1/x
			// division.
			decimal currentPrice = (info.Price ?? 0) / rate;
			decimal costPrice = (info.HistoryPrice ?? 0) / rate;
			decimal reservePrice = (history.Price ?? 0) / rate;
			// A .NET fixed-point format string; a PayRoundDecimal of 2 gives "F2", so a reserve of
			// 1234.5 renders as "1234.50".
			string format = "F" + info.Currency.PayRoundDecimal.ToString();

			builder.OpenElement(10, "ul");
			builder.AddAttribute(11, "class", "list-group list-group-flush col-sm");

			builder.OpenElement(12, "li");
			builder.AddAttribute(13, "class", "list-group-item d-flex justify-content-between lh-condensed");
			builder.AddMarkupContent(14, "<div class=\"text-center\"><h6>Резерв по расчету прибыли</h6></div>");
			builder.OpenElement(15, "div");
			builder.AddAttribute(16, "class", "text-center");
			builder.OpenElement(17, "strong");
			builder.AddContent(18, history.Reserve.ToString(format));
			builder.CloseElement();
			builder.AddMarkupContent(19, "<br>");
			builder.AddMarkupContent(20, "<small class=\"text-muted\">Значение</small>");
			builder.CloseElement();
			builder.OpenElement(22, "div");
			builder.AddAttribute(23, "class", "text-center");
			builder.OpenElement(24, "strong");
			// The snapshot time is converted from its stored value to the browser's local time.
			builder.AddContent(25, history.ReserveStamp.ToLocalTime());
			builder.CloseElement();
			builder.AddMarkupContent(26, "<br>");
			builder.AddMarkupContent(27, "<small class=\"text-muted\">Время</small>");
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenElement(29, "li");
			builder.AddAttribute(30, "class", "list-group-item d-flex justify-content-between lh-condensed");
			builder.AddMarkupContent(31, "<div class=\"text-center\"><h6>Резерв текущий</h6></div>");
			builder.OpenElement(32, "div");
			builder.AddAttribute(33, "class", "text-center");
			builder.OpenElement(34, "strong");
			builder.AddContent(35, info.ReserveAll.ToString(format));
			builder.CloseElement();
			builder.AddMarkupContent(36, "<br>");
			builder.AddMarkupContent(37, "<small class=\"text-muted\">Значение</small>");
			builder.CloseElement();
			builder.OpenElement(39, "div");
			builder.AddAttribute(40, "class", "text-center");
			builder.OpenElement(41, "strong");
			// Change since the profit calculation, e.g. a current reserve of 150 against a
			// snapshot of 100 shows 50, in the same format.
			builder.AddContent(42, (info.ReserveAll - history.Reserve).ToString(format));
			builder.CloseElement();
			builder.AddMarkupContent(43, "<br>");
			builder.AddMarkupContent(44, "<small class=\"text-muted\">Разница</small>");
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenElement(46, "li");
			builder.AddAttribute(47, "class", "list-group-item d-flex justify-content-between lh-condensed");
			builder.AddMarkupContent(48, "<div class=\"text-center\"><h6>Стоимость по расчету себестоимости резерва</h6></div>");
			builder.OpenElement(49, "div");
			builder.AddAttribute(50, "class", "text-right");
			// Values of at least 1, or exactly 0, are shown directly in the base currency.
			// Anything else, including negative values, is inverted: a reservePrice of 0.01 shows
			// "1 <base> = 100" in the currency itself. The zero test keeps 1/x from dividing by
			// zero.
			if (reservePrice >= 1 || reservePrice == 0)
			{
				builder.OpenElement(51, "span");
				builder.AddContent(52, MoneyHtml.Html(new Money(reservePrice, storage.Settings.DisplayBaseCurrency), MoneyFormatVariants.Calculation, true));
				builder.CloseElement();
			}
			else
			{
				builder.OpenElement(53, "span");
				builder.OpenElement(54, "span");
				builder.AddAttribute(55, "class", "text-muted");
				builder.AddContent(56, "1 ");
				builder.AddContent(57, storage.Settings.DisplayBaseCurrency.SmallName);
				builder.AddContent(58, " = ");
				builder.CloseElement();
				// The inverted amount is expressed in info.Currency, not in the base currency used
				// by the direct branch.
				builder.AddContent(60, MoneyHtml.Html(new Money(1 / reservePrice, info.Currency), MoneyFormatVariants.Calculation, true));
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenElement(62, "li");
			builder.AddAttribute(63, "class", "list-group-item d-flex justify-content-between lh-condensed");
			builder.AddMarkupContent(64, "<div class=\"text-center\"><h6>Курс</h6></div>");
			builder.OpenElement(65, "div");
			// Same direct-or-inverted rule as the reserve cost, applied to the current rate.
			if (currentPrice >= 1 || currentPrice == 0)
			{
				builder.OpenElement(66, "span");
				builder.AddContent(67, MoneyHtml.Html(new Money(currentPrice, storage.Settings.DisplayBaseCurrency), MoneyFormatVariants.Calculation, true));
				builder.CloseElement();
			}
			else
			{
				builder.OpenElement(68, "span");
				builder.OpenElement(69, "span");
				builder.AddAttribute(70, "class", "text-muted");
				builder.AddContent(71, "1 ");
				builder.AddContent(72, storage.Settings.DisplayBaseCurrency.SmallName);
				builder.AddContent(73, " = ");
				builder.CloseElement();
				builder.AddContent(75, MoneyHtml.Html(new Money(1 / currentPrice, info.Currency), MoneyFormatVariants.Calculation, true));
				builder.CloseElement();
			}
			builder.AddMarkupContent(76, "<br>");
			builder.AddMarkupContent(77, "<small class=\"text-muted\">Текущий</small>");
			builder.CloseElement();
			builder.OpenElement(79, "div");
			builder.AddAttribute(80, "class", "text-center");
			// Same rule again, for the cost price taken from info.HistoryPrice.
			if (costPrice >= 1 || costPrice == 0)
			{
				builder.OpenElement(81, "span");
				builder.AddContent(82, MoneyHtml.Html(new Money(costPrice, storage.Settings.DisplayBaseCurrency), MoneyFormatVariants.Calculation, true));
				builder.CloseElement();
			}
			else
			{
				builder.OpenElement(83, "span");
				builder.OpenElement(84, "span");
				builder.AddAttribute(85, "class", "text-muted");
				builder.AddContent(86, "1 ");
				builder.AddContent(87, storage.Settings.DisplayBaseCurrency.SmallName);
				builder.AddContent(88, " = ");
				builder.CloseElement();
				builder.AddContent(90, MoneyHtml.Html(new Money(1 / costPrice, info.Currency), MoneyFormatVariants.Calculation, true));
				builder.CloseElement();
			}
			builder.AddMarkupContent(91, "<br>");
			builder.AddMarkupContent(92, "<small class=\"text-muted\">Себестоимость</small>");
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenElement(94, "li");
			builder.AddAttribute(95, "class", "list-group-item justify-content-between lh-condensed align-items-stretch");
			builder.OpenComponent<Shared.CurrencyChart>(96);
			// The chart receives only the currency ID, not the already loaded history.
			builder.AddComponentParameter(97, "Currency", info.Currency.ID);
			builder.AddComponentReferenceCapture(98, value => currencyChart = (Shared.CurrencyChart)value);
			builder.CloseComponent();
			builder.CloseElement();

			builder.CloseElement();
		}
		builder.CloseElement();
		builder.CloseElement();

		builder.OpenElement(100, "div");
		builder.AddAttribute(101, "class", "col-sm-6");
		builder.OpenElement(102, "table");
		builder.AddAttribute(103, "class", "table");
		builder.AddMarkupContent(104, "<tr><th>ID</th><th>Время</th><th>Сумма</th><th>Оценка</th><th>Стоимость</th><th>Себестоимость</th><th>Прибыль</th><th>Документ</th></tr>");
		builder.OpenElement(105, "tbody");
		// Only history and info are checked here, so rows may render before storage settings are
		// available.
		if (history == null || info == null)
		{
			builder.OpenElement(106, "tr");
			builder.OpenElement(107, "td");
			builder.AddAttribute(108, "colspan", "8");
			builder.OpenComponent<Shared.Loading>(109);
			builder.CloseComponent();
			builder.CloseElement();
			builder.CloseElement();
		}
		else if (history.Buys?.Count > 0 && info.Currency != null)
		{
			foreach (var line in history.Buys!)
			{
				// A line's full value is its cost plus its profit, e.g. 80 + 20 = 100.
				decimal total = line.CostValue + line.ProfitValue;
				var basePrice = storage.Settings.DisplayBaseCurrencyPrice;
				// Same conversion rate as in the card; it does not depend on the line.
				decimal rate = basePrice > 0 && info.PriceCurrency?.ID != storage.Settings.DisplayBaseCurrency?.ID ? basePrice.Value : 1;
				// Value per unit of the purchased sum. Example: total 100, InLineSumValue 50 and
				// rate 1 give 2. A zero sum is replaced by 1, giving total / rate. An estimate of
				// 0.25 falls into the else branch and shows 4 in the currency itself.
				decimal estimate = total / ((line.InLineSumValue == 0 ? 1 : line.InLineSumValue) * rate);

				builder.OpenElement(110, "tr");
				builder.OpenElement(111, "td");
				builder.AddContent(112, line.ID);
				builder.CloseElement();
				builder.OpenElement(114, "td");
				builder.AddContent(115, XDateTime.View(line.Stamp, null));
				builder.CloseElement();
				builder.OpenElement(117, "td");
				// Only the sum column is shown in the line's own currency; the cost, profit and
				// total columns call DisplaySum without a currency.
				builder.AddContent(118, MoneyHtml.Html(storage.DisplaySum(line.InLineSumValue, info.Currency), MoneyFormatVariants.Pay, true));
				builder.CloseElement();
				if (estimate >= 1 || estimate == 0)
				{
					builder.OpenElement(119, "td");
					builder.AddContent(120, MoneyHtml.Html(storage.DisplaySum(estimate, storage.Settings.DisplayBaseCurrency), MoneyFormatVariants.Calculation, true));
					builder.CloseElement();
				}
				else
				{
					builder.OpenElement(121, "td");
					builder.AddContent(122, MoneyHtml.Html(storage.DisplaySum(1 / estimate, info.Currency), MoneyFormatVariants.Calculation, true));
					builder.CloseElement();
				}
				builder.OpenElement(123, "td");
				builder.AddContent(124, MoneyHtml.Html(storage.DisplaySum(total), MoneyFormatVariants.Pay, true));
				builder.CloseElement();
				builder.OpenElement(126, "td");
				builder.AddContent(127, MoneyHtml.Html(storage.DisplaySum(line.CostValue), MoneyFormatVariants.Pay, true));
				builder.CloseElement();
				builder.OpenElement(129, "td");
				builder.AddContent(130, MoneyHtml.Html(storage.DisplaySum(line.ProfitValue), MoneyFormatVariants.Pay, true));
				builder.CloseElement();
				// A line links to its exchange when ExchangeID is set, and otherwise to the
				// balance adjustment with BalanceAdjustmentID.
				if (line.ExchangeID.HasValue)
				{
					builder.OpenElement(131, "td");
					builder.AddContent(132, ObjectLinkExt.HLink(new ObjectLink(ObjectLinkTypes.Exchange, line.ExchangeID.ToString()), null));
					builder.CloseElement();
				}
				else
				{
					builder.OpenElement(133, "td");
					builder.AddContent(134, ObjectLinkExt.HLink(new ObjectLink(ObjectLinkTypes.BalanceAdjustment, line.BalanceAdjustmentID.ToString()), null));
					builder.CloseElement();
				}
				builder.CloseElement();
			}
			// The totals row takes Sum, SumCost and SumProfit from the history object instead of
			// adding up the rendered lines.
			builder.OpenElement(135, "tr");
			builder.AddMarkupContent(136, "<td colspan=\"2\">Итого:</td>");
			builder.OpenElement(137, "td");
			builder.AddContent(138, MoneyHtml.Html(storage.DisplaySum(history.Sum, info.Currency), MoneyFormatVariants.Pay, true));
			builder.CloseElement();
			builder.AddMarkupContent(139, "<td></td>");
			builder.OpenElement(140, "td");
			builder.AddContent(141, MoneyHtml.Html(storage.DisplaySum(history.SumCost + history.SumProfit), MoneyFormatVariants.Pay, true));
			builder.CloseElement();
			builder.OpenElement(143, "td");
			builder.AddContent(144, MoneyHtml.Html(storage.DisplaySum(history.SumCost), MoneyFormatVariants.Pay, true));
			builder.CloseElement();
			builder.OpenElement(146, "td");
			builder.AddContent(147, MoneyHtml.Html(storage.DisplaySum(history.SumProfit), MoneyFormatVariants.Pay, true));
			builder.CloseElement();
			builder.AddMarkupContent(148, "<td></td>");
			builder.CloseElement();
		}
		else
		{
			builder.AddMarkupContent(149, "<tr><td colspan=\"8\">Нет данных</td></tr>");
		}
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
	}

	protected override async Task OnInitializedAsync()
	{
		// Settings are fetched only when the display base currency is missing, and are awaited
		// before any data request, since the card depends on them.
		if (storage?.Settings?.DisplayBaseCurrency == null)
		{
			await storage!.UpdateSettings();
		}
		id = Enum.Parse<CurrencyIds>(idstr!);
		if (id != CurrencyIds.None)
		{
			try
			{
				// The info request must come first, because the title and card read info and the
				// history alone cannot replace Loading.
				info = await repository.GetCurrencyInfo(id, true);
				// The start of the requested history is DateTime.MinValue.
				var hr = await repository.CurrencyPriceHistory(id, DateTime.MinValue);
				// A non-zero code leaves history null even though info was set, so both panes keep
				// showing Loading.
				if (hr.Code != 0)
				{
					Console.WriteLine($"Price history load error {hr.Code} {hr.Description}");
					return;
				}
				history = hr.Value;
				StateHasChanged();
			}
			catch (Exception e)
			{
				Console.WriteLine("Price history load error " + e.Message + e.StackTrace);
			}
		}
	}



	public void Dispose()
	{

	}
}
