/*
 * Shows one currency's edit form, info panel and streams, reloading the data every 5000 ms.
 * OnInitialized creates and starts a PageRefresh that calls refresh. Dispose releases it. refresh
 * parses the route id into CurrencyIds, stores the repository result in Currency and re-renders.
 * Until the first load succeeds the content area shows Loading. Cancelling the edit form navigates
 * to /currencies.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using shared;

namespace manager.client.Pages;

[Route("/currency/{id}")]
public class CurrencyPage : ComponentBase, IDisposable
{
	[Parameter]
	public string? id { get; set; }

	[Inject]
	NavigationManager UriHelper { get; set; } = null!;
	[Inject]
	IManagerRepository repository { get; set; } = null!;
	CurInfo? Currency { get; set; }
	Shared.CurrencyInfo? info { get; set; }
	Shared.CurrencyEdit? edit { get; set; }

	Templates.PageRefresh refresher = null!;

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<Templates.PageTemplate>(0);
		// Null-conditional access keeps the title renderable before loading; it then shows only
		// the prefix and the " // " separator with empty names.
		builder.AddComponentParameter(1, "TitleText", "Валюта " + Currency?.Currency?.AdminName + " // " + Currency?.Currency?.PaySystem?.AdminName);
		builder.AddAttribute(2, "Content", new RenderFragment(renderContent));
		builder.CloseComponent();
	}

	void renderContent(RenderTreeBuilder builder)
	{
		// Currency stays null until the first refresh returns without an exception, so the whole
		// content area is a single Loading component until then.
		if (Currency == null)
		{
			builder.OpenComponent<Shared.Loading>(3);
			builder.CloseComponent();
			return;
		}
		builder.OpenElement(4, "div");
		builder.AddAttribute(5, "class", "row");

		builder.OpenElement(6, "div");
		builder.AddAttribute(7, "class", "col-sm-6");
		builder.OpenComponent<Shared.CurrencyEdit>(8);
		builder.AddComponentParameter(9, "LastCurrency", Currency);
		builder.AddComponentParameter(10, "OnCancel", new Action(cancelEdit));
		// Stores the rendered CurrencyEdit instance in edit; info below is captured the same way
		// from CurrencyInfo.
		builder.AddComponentReferenceCapture(11, value => edit = (Shared.CurrencyEdit)value);
		builder.CloseComponent();
		builder.CloseElement();

		builder.OpenElement(13, "div");
		builder.AddAttribute(14, "class", "col-sm-6");
		builder.OpenComponent<Shared.CurrencyInfo>(15);
		builder.AddComponentParameter(16, "Currency", Currency);
		builder.AddComponentReferenceCapture(17, value => info = (Shared.CurrencyInfo)value);
		builder.CloseComponent();
		builder.CloseElement();

		builder.CloseElement();

		builder.OpenElement(19, "div");
		builder.AddAttribute(20, "class", "row mt-3");
		builder.OpenComponent<Shared.CurrencyStreams>(21);
		builder.AddComponentParameter(22, "ShowAverageSum", true);
		builder.AddComponentParameter(23, "Class", "col-sm");
		builder.AddComponentParameter(24, "Currency", Currency);
		builder.CloseComponent();
		builder.CloseElement();
	}

	public void Dispose()
	{
		// refresher is null if Dispose runs before OnInitialized has assigned it.
		if (refresher != null)
		{
			refresher.Dispose();
		}
	}

	protected override void OnInitialized()
	{
		// refresh is the callback and 5000 the interval passed to the timer helper; Start is
		// called right away.
		refresher = new Templates.PageRefresh(refresh, 5000);
		refresher.Start();
	}

	/// <summary>
	/// Обновить информацию
	/// </summary>
	protected async Task refresh()
	{
		try
		{
			// The second argument is false on the first call and true once any Currency has been
			// loaded. Enum.Parse throws for an id that is not a CurrencyIds name or number; the
			// catch then keeps the previous Currency.
			Currency = await repository.GetCurrencyInfo(Enum.Parse<CurrencyIds>(id!), Currency != null);
			StateHasChanged();
		}
		catch (Exception e)
		{
			// Errors are only written to the console; the page keeps its last data, or Loading if
			// nothing has loaded yet.
			Console.WriteLine(e.Message);
		}
	}
	void cancelEdit()
	{
		UriHelper.NavigateTo("/currencies");
	}
}
