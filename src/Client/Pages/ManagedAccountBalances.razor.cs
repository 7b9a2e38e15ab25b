/*
 * Shows a paged history of balance changes for the managed account whose ID is in the route, one
 * table row per BalanceDelta. OnInitialized starts a PageRefresh that calls refresh with a 15000
 * interval, and Dispose stops it. refresh loads the account and the current page of history from
 * the repository, or stores the failure in result. prev and next change page and reload at once;
 * later periodic reloads keep using that page. Every amount goes through sum, which reads the
 * loaded account's currency.
 */
using manager.client.Templates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using shared;
using templates;

namespace manager.client.Pages;


/// <summary>
/// refresh parses id with int.Parse, so a non-numeric value throws inside its try and is shown as
/// an error result.
/// </summary>
[Route("/managedaccountbalances/{id}")]
public class ManagedAccountBalancesPage : ComponentBase, IDisposable
{
	[Parameter]
	public string id { get; set; }

	[Inject] IManagerRepository repository { get; set; }

	PageRefresh refresher;


	protected override void OnInitialized()
	{
		refresher = PageRefresh.Run(refresh, 15000);
	}


	List<BalanceDelta> history { get; set; }

	PaySysManagedAccount account { get; set; }

	Result result;

	/// <summary>
	/// The null check covers disposal before OnInitialized has created the refresher.
	/// </summary>
	public void Dispose()
	{
		refresher?.Dispose();
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<PageTemplate>(0);
		builder.AddComponentParameter(1, "TitleText", "История балансов управляемого счета " + id);
		builder.AddAttribute(2, "Actions", (RenderFragment)(actions =>
		{
			actions.OpenElement(3, "button");
			actions.AddAttribute(4, "class", "btn btn-info");
			actions.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, prev));
			// The button is disabled on page 0 because prev cannot go below it.
			actions.AddAttribute(6, "disabled", page == 0);
			actions.AddMarkupContent(7, "Позже");
			actions.CloseElement();
			actions.AddMarkupContent(8, "\n");
			actions.OpenElement(9, "button");
			actions.AddAttribute(10, "class", "btn btn-info");
			actions.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, next));
			actions.AddMarkupContent(12, "Раньше");
			actions.CloseElement();
		}));
		builder.AddAttribute(13, "Content", (RenderFragment)renderBalances);
		builder.CloseComponent();
	}

	void renderBalances(RenderTreeBuilder content)
	{
		content.OpenElement(14, "div");
		content.AddAttribute(15, "class", "row");
		content.OpenElement(16, "div");
		content.AddAttribute(17, "class", "col-sm-12");
		content.OpenElement(18, "table");
		content.AddAttribute(19, "id", "BalancesTable");
		content.AddAttribute(20, "class", "table table-striped table-bordered");
		content.AddAttribute(21, "style", "width:100%");
		content.AddMarkupContent(22, "<thead><tr><th>Время</th>\n<th class=\"sum\">Свободно</th>\n<th class=\"sum\">Заблокировано</th>\n<th class=\"sum\">Всего</th>\n<th class=\"sum\">Прочитано</th>\n<th class=\"sum\">Расхождение</th>\n<th>Задача</th>\n<th>Обмен</th></tr></thead>\n");
		content.OpenElement(23, "tbody");

		// A single loading row spans all 8 columns. Both values are required because sum reads
		// account.Currency.
		if (history == null || account == null)
		{
			content.OpenElement(24, "tr");
			content.OpenElement(25, "td");
			content.AddAttribute(26, "colspan", "8");
			content.OpenComponent<Shared.Loading>(27);
			content.CloseComponent();
			content.CloseElement();
			content.CloseElement();
		}
		else
		{
			int row = 1;
			foreach (var delta in history)
			{
				content.OpenElement(28, "tr");
				content.AddAttribute(29, "role", "row");
				// row starts at 1, so the first row is "odd" and the classes alternate from there.
				content.AddAttribute(30, "class", row % 2 == 0 ? "even" : "odd");

				content.OpenElement(31, "td");
				content.AddContent(32, XDateTime.View(delta.Stamp, null));
				content.CloseElement();
				content.AddMarkupContent(33, "\n");

				content.OpenElement(34, "td");
				content.AddAttribute(35, "class", "sum");
				// The free amount is total minus blocked: operative 100 and blocked 30 show 70.
				content.AddContent(36, sum(delta.OperativeValue - delta.BlockedValue));
				content.CloseElement();
				content.AddMarkupContent(37, "\n");

				content.OpenElement(38, "td");
				content.AddAttribute(39, "class", "sum");
				// A non-zero change is shown before the value, green when positive and red when
				// negative. A blocked change of -5 with 25 blocked shows a red -5 next to 25.
				if (delta.BlockedDelta != 0)
				{
					content.OpenElement(40, "span");
					content.AddAttribute(41, "class", "sum mr-2 " + (delta.BlockedDelta > 0 ? "text-success" : "text-danger"));
					content.AddContent(42, sum(delta.BlockedDelta));
					content.CloseElement();
				}
				content.AddContent(43, sum(delta.BlockedValue));
				content.CloseElement();
				content.AddMarkupContent(44, "\n");

				content.OpenElement(45, "td");
				content.AddAttribute(46, "class", "sum");
				if (delta.OperativeDelta != 0)
				{
					content.OpenElement(47, "span");
					content.AddAttribute(48, "class", "sum mr-2 " + (delta.OperativeDelta > 0 ? "text-success" : "text-danger"));
					content.AddContent(49, sum(delta.OperativeDelta));
					content.CloseElement();
				}
				content.AddContent(50, sum(delta.OperativeValue));
				content.CloseElement();
				content.AddMarkupContent(51, "\n");

				content.OpenElement(52, "td");
				content.AddAttribute(53, "class", "sum");
				if (delta.ReadedDelta != 0)
				{
					content.OpenElement(54, "span");
					content.AddAttribute(55, "class", "sum mr-2 " + (delta.ReadedDelta > 0 ? "text-success" : "text-danger"));
					content.AddContent(56, sum(delta.ReadedDelta));
					content.CloseElement();
				}
				content.AddContent(57, sum(delta.ReadedValue));
				content.CloseElement();

				// The discrepancy is read minus total, shown only when a read value exists and
				// differs. Read 105 against total 100 shows 5; otherwise an empty cell keeps the
				// column count at 8.
				if (delta.ReadedValue.HasValue && delta.ReadedValue.GetValueOrDefault() - delta.OperativeValue != 0)
				{
					content.OpenElement(58, "td");
					content.AddAttribute(59, "class", "sum text-info");
					content.AddContent(60, sum(delta.ReadedValue.GetValueOrDefault() - delta.OperativeValue));
					content.CloseElement();
				}
				else
				{
					content.AddMarkupContent(61, "<td class=\"sum\"></td>");
				}

				content.OpenElement(62, "td");
				if (delta.TransferTask != null)
				{
					content.OpenElement(63, "span");
					content.AddContent(64, ObjectLinkExt.HLink(delta.TransferTask.Link, $"[{delta.TransferTaskID} {delta.TransferTask.State} {delta.TransferTask.Type}]"));
					content.CloseElement();
					content.AddMarkupContent(65, "\n");
					content.OpenElement(66, "span");
					content.AddContent(67, delta.TransferTask.SumDest);
					content.CloseElement();
				}
				content.CloseElement();
				content.AddMarkupContent(68, "\n");

				content.OpenElement(69, "td");
				if (delta.TransferTask?.ExchangeID != null)
				{
					content.OpenElement(70, "span");
					// The link target uses the raw ExchangeID, while the visible text is the value
					// from Exchange.BaseToClientID.
					content.AddContent(71, ObjectLinkExt.HLink(new ObjectLink(ObjectLinkTypes.Exchange, delta.TransferTask.ExchangeID.ToString()), $"[{Exchange.BaseToClientID(delta.TransferTask.ExchangeID)}]"));
					content.CloseElement();
				}
				content.CloseElement();

				content.CloseElement();
				row++;
			}
		}

		// These close tbody and table; the result view then goes inside the column div before that
		// div and the row div close.
		content.CloseElement();
		content.CloseElement();
		content.OpenComponent<Shared.ResultView>(72);
		content.AddComponentParameter(73, "Result", result);
		content.CloseComponent();
		content.CloseElement();
		content.CloseElement();
	}

	/// <summary>
	/// On a non-zero Code, the previous account and history stay on screen and only result changes.
	/// A successful load clears result. Exceptions are written to the console and wrapped in a
	/// Result for display.
	/// </summary>
	protected async Task refresh()
	{
		try
		{
			var r = await repository.GetAccountBalanceHistory(int.Parse(id), page);

			if (r.Code != 0)
			{
				Console.WriteLine(r.Description);
				// Shown under the table until a load succeeds.
				result = r;
				StateHasChanged();
			}
			else
			{
				result = null;
				account = r.Value.Item1;
				history = r.Value.Item2;

				StateHasChanged();
			}
		}
		catch (Exception ex)
		{
			Console.WriteLine(XException.MessageTrace(ex));
			result = new Result(ex);
			StateHasChanged();
		}
	}

	protected string sum(decimal? amount)
	{
		// A null amount prints as zero. Decimals come from the currency, so a PayRoundDecimal of 2
		// gives format "F2" and 7.5 prints as "7.50". account must be loaded first.
		return amount.GetValueOrDefault().ToString($"F{account.Currency.PayRoundDecimal}");
	}


	async Task prev()
	{
		// The page index is clamped so it never goes below 0.
		page = Math.Max(page - 1, 0);

		await refresh();
	}

	async Task next()
	{
		// There is no upper bound here; what a page past the end returns is up to the repository.
		page = page + 1;

		await refresh();
	}

	/// <summary>
	/// This starts at 0 and is passed as-is to GetAccountBalanceHistory on every refresh, including
	/// timed ones.
	/// </summary>
	int page;


}
