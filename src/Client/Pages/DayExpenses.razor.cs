/*
 * Lists the "other expenses" for the period given in the dates route value. OnInitializedAsync
 * passes the raw value to the repository's DayExpenses call and stores the returned list, and the
 * response description becomes the period in the page title. Until the list arrives the table
 * shows a single Loading row. After that each expense gets one row with its time, its sum in its
 * own currency, an estimate, and a "set name - description" text.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using shared;

namespace manager.client.Pages;

[Route("/dayexpenses/{dates}")]
public class DayExpenses : ComponentBase, IDisposable
{
	[Parameter]
	public string? dates { get; set; }
	[Inject]
	IManagerRepository repository { get; set; } = null!;
	[Inject]
	LocalStorage storage { get; set; } = null!;
	/// <summary>
	/// Appended to the title; empty until a successful response supplies its Description.
	/// </summary>
	string period = string.Empty;

	List<AccrualDividend>? Expenses;

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<Templates.PageTemplate>(0);
		builder.AddComponentParameter(1, "TitleText", "Прочие расходы " + period);
		builder.AddAttribute(2, "Content", new RenderFragment(renderContent));
		builder.CloseComponent();
	}

	void renderContent(RenderTreeBuilder builder)
	{
		builder.OpenElement(3, "table");
		builder.AddAttribute(4, "class", "table");
		builder.AddMarkupContent(5, "<tr><th>Время</th><th>Сумма</th><th>Оценка</th><th>Описание</th></tr>");
		builder.OpenElement(6, "tbody");
		if (Expenses == null)
		{
			builder.OpenElement(7, "tr");
			builder.OpenElement(8, "td");
			builder.AddAttribute(9, "colspan", "4");
			builder.OpenComponent<Shared.Loading>(10);
			builder.CloseComponent();
			builder.CloseElement();
			builder.CloseElement();
		}
		else
		{
			// An empty list renders only the header row, with no "no data" row.
			foreach (var expense in Expenses)
			{
				builder.OpenElement(11, "tr");
				builder.OpenElement(12, "td");
				builder.AddContent(13, XDateTime.View(expense.Stamp, null));
				builder.CloseElement();
				builder.OpenElement(15, "td");
				builder.AddContent(16, MoneyHtml.Html(storage.DisplaySum(expense.Sum, expense.Currency), MoneyFormatVariants.Pay, true));
				builder.CloseElement();
				builder.OpenElement(18, "td");
				// The estimate uses InSum for dividend accruals and Sum for every other type,
				// converted by DisplaySum without a currency argument.
				builder.AddContent(19, MoneyHtml.Html(storage.DisplaySum(expense.Type == AccrualTypes.Dividend ? expense.InSum : expense.Sum), MoneyFormatVariants.Pay, true));
				builder.CloseElement();
				builder.OpenElement(21, "td");
				builder.AddContent(22, expense.Sets.Name);
				builder.AddContent(23, " - ");
				builder.AddContent(24, expense.Description);
				builder.CloseElement();
				builder.CloseElement();
			}
		}
		builder.CloseElement();
		builder.CloseElement();
	}

	protected override async Task OnInitializedAsync()
	{
		period = "";
		// With a blank route value nothing is requested, so Expenses stays null and the table shows
		// loading indefinitely.
		if (!string.IsNullOrWhiteSpace(dates))
		{
			try
			{
				// The route value is passed unparsed; the repository receives whatever the URL
				// segment contains.
				var sr = await repository.DayExpenses(dates);
				if (sr.Code == 0)
				{
					Expenses = sr.Value;
					period = sr.Description;
				}
				else
				{
					Console.WriteLine($"Salary load error {sr.Code} {sr.Description}");
				}
				// Re-renders on error too, so the title reflects the reset period. On error Expenses
				// stays null and the loading row remains.
				StateHasChanged();
			}
			catch (Exception e)
			{
				// Exceptions are only logged. Expenses keeps its previous value, null on this
				// first load, so the loading row remains.
				Console.WriteLine("Salary load error " + e.Message + e.StackTrace);
			}
		}
	}
	public void Dispose()
	{
	}
}
