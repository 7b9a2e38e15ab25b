/*
 * Shows log entries in a server-paged, filterable grid and opens a popup with the details of a
 * clicked row. The grid's data source is created once and points at the api/Logging/Query
 * endpoint, so paging, sorting and filtering go through that endpoint. A row click stores the row
 * in opened through the grid's selection binding, and showLine opens the popup. The popup's footer
 * button sends the opened entry's ID to repo.LoggingCompress. On success it closes the popup and
 * reloads the grid through the captured grid reference, which the header's refresh button also
 * uses.
 */
using DevExpress.Blazor;
using manager.client.Templates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using shared;
using templates;

namespace manager.client.Pages;

[Route("/logging")]
public class LoggingPage : ComponentBase, IDisposable
{
	[Inject] IManagerRepository repo { get; set; }
	[Inject] private HttpApiClient api { get; set; }
	[Inject] LocalStorage storage { get; set; }

	/// <summary>
	/// Only the level column reads this: while it is not above zero, the level filter row starts
	/// preset to Warning, and otherwise it starts empty.
	/// </summary>
	public LogLevel type { get; set; }


	/// <summary>
	/// These are the items of the level filter combo box; the Id of the chosen item becomes the
	/// column's filter value.
	/// </summary>
	private static readonly EnumName<LogLevel>[] LevelNames = new[] {
		new EnumName<LogLevel>(LogLevel.Debug, "Debug"),
		new EnumName<LogLevel>(LogLevel.Information, "Information"),
		new EnumName<LogLevel>(LogLevel.Warning, "Warning"),
		new EnumName<LogLevel>(LogLevel.Error, "Error"),
		new EnumName<LogLevel>(LogLevel.Critical, "Critical"),
		new EnumName<LogLevel>(LogLevel.Hacked, "Hacked")
	};

	/// <summary>
	/// Typed as object because it is passed straight to the grid's Data parameter. It stays null
	/// until OnInitializedAsync runs, and renderGrid shows a loading text in that case.
	/// </summary>
	object lines;


	protected override async Task OnInitializedAsync()
	{
		// The URL is joined by plain concatenation, so BaseUrl has to end with a slash for the
		// path to land after it.
		lines = new GridDevExtremeDataSource<Logging>(api.Http, new Uri(api.BaseUrl + "api/Logging/Query"));

		await base.OnInitializedAsync();
	}

	/// <summary>
	/// The render tree is built by hand, so each sequence number must stay fixed for its position
	/// across renders. The numbers used inside the nested fragments are skipped here so that each
	/// one is unique on the page.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenComponent<PageTemplate>(0);
		builder.AddComponentParameter(1, "TitleText", "Логи");
		builder.AddAttribute(2, "Actions", (RenderFragment)(actions =>
		{
			actions.OpenElement(3, "button");
			actions.AddAttribute(4, "class", "btn btn-primary");
			actions.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, refresh));
			actions.AddMarkupContent(6, "Обновить");
			actions.CloseElement();
		}));
		builder.AddAttribute(7, "Content", (RenderFragment)renderGrid);
		builder.CloseComponent();
		builder.AddMarkupContent(62, "\n\n");

		builder.OpenComponent<DxPopup>(63);
		// While nothing is opened, opened?.ID is null and the header shows no number.
		builder.AddComponentParameter(64, "HeaderText", $"Строка {opened?.ID}");
		builder.AddComponentParameter(65, "Scrollable", true);
		builder.AddComponentParameter(66, "CssClass", "big-popup");
		builder.AddComponentParameter(67, "ShowFooter", true);
		builder.AddComponentParameter(68, "Visible", loglineVisible);
		// This writes the popup's own close back into loglineVisible, so the next render does not
		// show it again.
		builder.AddComponentParameter(69, "VisibleChanged", EventCallback.Factory.Create<bool>(this, (bool value) => { loglineVisible = value; }));
		// The template ignores the popup info and uses renderPopupBody as the fragment; the footer
		// template below works the same way.
		builder.AddAttribute(70, "BodyContentTemplate", (RenderFragment<IPopupElementInfo>)(info => renderPopupBody));
		builder.AddAttribute(104, "FooterContentTemplate", (RenderFragment<IPopupElementInfo>)(info => renderPopupFooter));
		builder.CloseComponent();
	}

	void renderGrid(RenderTreeBuilder content)
	{
		if (lines == null)
		{
			content.AddMarkupContent(8, "<p><em>Loading...</em></p>");
			return;
		}

		content.OpenComponent<DxGrid>(9);
		content.AddComponentParameter(10, "Data", lines);
		content.AddComponentParameter(11, "PagerPosition", GridPagerPosition.Top);
		content.AddComponentParameter(12, "AllowSelectRowByClick", true);
		content.AddComponentParameter(13, "RowClick", EventCallback.Factory.Create<GridRowClickEventArgs>(this, showLine));
		content.AddComponentParameter(14, "PageSize", 20);
		content.AddComponentParameter(15, "PageSizeSelectorVisible", true);
		content.AddComponentParameter(16, "PageSizeSelectorItems", new List<int> { 15, 20, 50, 100, 200 });
		content.AddComponentParameter(17, "ShowFilterRow", true);
		// Selection is two-way bound: a row selected by click goes through the Opened setter into
		// opened, which drives the popup contents.
		content.AddComponentParameter(18, "SelectedDataItem", Opened);
		content.AddComponentParameter(19, "SelectedDataItemChanged", EventCallback.Factory.Create<object>(this, (object value) => { Opened = value; }));
		content.AddAttribute(20, "Columns", (RenderFragment)renderColumns);
		// The reference becomes available once the grid has rendered, and refresh relies on it.
		content.AddComponentReferenceCapture(61, reference => grid = (DxGrid)reference);
		content.CloseComponent();
	}

	void renderColumns(RenderTreeBuilder columns)
	{
		columns.OpenComponent<DxGridDataColumn>(21);
		columns.AddComponentParameter(22, "Caption", "Время");
		columns.AddComponentParameter(23, "FieldName", "Stamp");
		columns.AddComponentParameter(24, "Width", "12em");
		columns.AddComponentParameter(25, "SortOrder", GridColumnSortOrder.Descending);
		columns.AddComponentParameter(26, "SortIndex", 0);
		columns.AddAttribute(27, "CellDisplayTemplate", (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(context => cell =>
		{
			var line = context.DataItem as Logging;
			// Entries with an End value show End above Stamp. An entry left at DateTime.MinValue
			// shows Stamp alone.
			if (line.End != DateTime.MinValue)
			{
				cell.AddContent(28, XDateTime.View(line.End, null));
				cell.AddMarkupContent(29, "<br>");
			}
			cell.AddContent(30, XDateTime.View(line.Stamp, null));
			cell.AddMarkupContent(31, "\n<br>");
		}));
		columns.CloseComponent();
		columns.AddMarkupContent(32, "\n");

		columns.OpenComponent<DxGridDataColumn>(33);
		columns.AddComponentParameter(34, "Caption", "Уровень");
		columns.AddComponentParameter(35, "FieldName", "Level");
		columns.AddComponentParameter(36, "Width", "8em");
		columns.AddComponentParameter(37, "FilterRowValue", type > 0 ? null : (object)LogLevel.Warning);
		// With GreaterOrEqual, a chosen level keeps rows at that level and above in enum order.
		// The default preset therefore shows Warning and every level after it.
		columns.AddComponentParameter(38, "FilterRowOperatorType", GridFilterRowOperatorType.GreaterOrEqual);
		columns.AddAttribute(39, "FilterRowCellTemplate", (RenderFragment<GridDataColumnFilterRowCellTemplateContext>)(context => cell =>
		{
			cell.OpenComponent<DxComboBox<EnumName<LogLevel>, EnumName<LogLevel>>>(40);
			cell.AddComponentParameter(41, "SelectedItemChanged", EventCallback.Factory.Create<EnumName<LogLevel>>(this, (EnumName<LogLevel> value) =>
			{
				// Clearing the combo box gives null, which removes the filter; any other item
				// filters by its Id.
				context.FilterRowValue = value is null ? null : (LogLevel?)value.Id;
			}));
			cell.AddComponentParameter(42, "Data", LevelNames);
			cell.AddComponentParameter(43, "TextFieldName", "Name");
			cell.AddComponentParameter(44, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Auto);
			cell.CloseComponent();
		}));
		columns.AddAttribute(45, "CellDisplayTemplate", (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(context => cell =>
		{
			var line = context.DataItem as Logging;
			// Debug, Hacked and any level not listed fall through to the default, so they share
			// the danger style with Error and Critical.
			var css = line.Level switch
			{
				LogLevel.Error => "text-danger",
				LogLevel.Critical => "text-danger",
				LogLevel.Warning => "text-warning",
				LogLevel.Information => "text-info",
				_ => "text-danger"
			};
			cell.OpenElement(46, "span");
			cell.AddAttribute(47, "class", css);
			cell.AddContent(48, line.Level);
			cell.CloseElement();
			// A repeat count appears under the level only when it is positive.
			if (line.Count > 0)
			{
				cell.AddMarkupContent(49, "<br>");
				cell.AddContent(50, line.Count);
			}
		}));
		columns.CloseComponent();
		columns.AddMarkupContent(51, "\n");

		columns.OpenComponent<DxGridDataColumn>(52);
		columns.AddComponentParameter(53, "Caption", "Раздел");
		columns.AddComponentParameter(54, "FieldName", "Section");
		columns.AddComponentParameter(55, "Width", "7em");
		columns.CloseComponent();
		columns.AddMarkupContent(56, "\n");

		columns.OpenComponent<DxGridDataColumn>(57);
		columns.AddComponentParameter(58, "Caption", "Текст");
		columns.AddComponentParameter(59, "FieldName", "Message");
		// The message filter matches a typed fragment anywhere in the text instead of the column's
		// default operator.
		columns.AddComponentParameter(60, "FilterRowOperatorType", GridFilterRowOperatorType.Contains);
		columns.CloseComponent();
	}

	/// <summary>
	/// The result view is rendered after the details in both branches, so a compress outcome stays
	/// visible while the popup is open.
	/// </summary>
	void renderPopupBody(RenderTreeBuilder body)
	{
		if (opened == null)
		{
			body.OpenComponent<Shared.Loading>(71);
			body.CloseComponent();
		}
		else
		{
			body.OpenElement(72, "ul");
			body.AddAttribute(73, "class", "list-group");

			body.OpenElement(74, "li");
			body.AddAttribute(75, "class", "list-group-item d-flex justify-content-between align-items-center");
			body.AddMarkupContent(76, "<span>Время</span>\n");
			body.OpenElement(77, "span");
			body.AddContent(78, XDateTime.View(opened.Stamp, null));
			body.CloseElement();
			body.AddMarkupContent(79, "\n");
			body.OpenElement(80, "span");
			body.AddContent(81, XDateTime.View(opened.End, null));
			body.CloseElement();
			body.CloseElement();
			body.AddMarkupContent(82, "\n");

			body.OpenElement(83, "li");
			body.AddAttribute(84, "class", "list-group-item d-flex justify-content-between align-items-center");
			body.AddMarkupContent(85, "<span>Уровень</span>\n");
			body.OpenElement(86, "span");
			body.AddContent(87, opened.Level);
			body.CloseElement();
			body.AddMarkupContent(88, "\n");
			body.AddMarkupContent(89, "<span>Источник</span>\n");
			body.OpenElement(90, "span");
			body.AddContent(91, opened.Section);
			body.CloseElement();
			body.AddMarkupContent(92, "\n");
			body.AddMarkupContent(93, "<span>Счетчик</span>\n");
			body.OpenElement(94, "span");
			body.AddContent(95, opened.Count);
			body.CloseElement();
			body.CloseElement();
			body.AddMarkupContent(96, "\n");

			body.OpenElement(97, "li");
			body.AddAttribute(98, "class", "list-group-item d-flex justify-content-between align-items-center");
			body.OpenElement(99, "span");
			body.AddAttribute(100, "class", "text-break");
			body.AddContent(101, opened.Message);
			body.CloseElement();
			body.CloseElement();

			body.CloseElement();
		}

		body.OpenComponent<Shared.ResultView>(102);
		body.AddComponentParameter(103, "Result", result);
		body.CloseComponent();
	}

	void renderPopupFooter(RenderTreeBuilder footer)
	{
		footer.OpenComponent<DxButton>(105);
		footer.AddComponentParameter(106, "CssClass", "px-4");
		footer.AddComponentParameter(107, "RenderStyle", ButtonRenderStyle.Secondary);
		footer.AddComponentParameter(108, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, compress));
		footer.AddComponentParameter(109, "Text", "Сжать строки");
		footer.CloseComponent();
	}

	DxGrid grid;

	bool loglineVisible = false;
	private object Opened { get => opened; set => opened = value as Logging; }

	/// <summary>
	/// The selection binding sets opened, so this method only shows the popup. It clears any result
	/// left by an earlier compress, so a new row does not show a stale message.
	/// </summary>
	void showLine(GridRowClickEventArgs e)
	{
		loglineVisible = true;
		result = null;
		StateHasChanged();
	}

	/// <summary>
	/// This only runs for an opened entry with a positive ID. The result is kept for the popup
	/// body. On success the popup is hidden and the grid reloaded. InvokeAsync(StateHasChanged)
	/// re-renders after the awaited call.
	/// </summary>
	async void compress()
	{
		if (opened?.ID > 0)
		{
			result = await repo.LoggingCompress(opened.ID);

			if (result.Success)
			{
				loglineVisible = false;
				refresh();
			}

			await InvokeAsync(StateHasChanged);
		}
	}

	/// <summary>
	/// This is written only through the Opened setter, which turns any non-Logging value into null.
	/// </summary>
	Logging opened;
	Result result;

	public void Dispose()
	{

	}

	/// <summary>
	/// Asks the grid to query its data source again.
	/// </summary>
	void refresh()
	{
		grid.Reload();
	}
}
