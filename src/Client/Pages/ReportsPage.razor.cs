/*
 * A Blazor page at /reports loads the report list from the repository when it starts and shows it
 * as a clickable table. Clicking a row sets Selected and re-renders, so the right-hand card shows
 * that report's name, description and one editor row per parameter. Each parameter row has a
 * checkbox bound to Setted and an input chosen by the parameter's Type, and every input writes
 * straight into the parameter object held by Selected. The "Сформировать" button assigns Selected
 * to storage.Report and navigates to a report view chosen by the report's Type. All markup is
 * built by hand with RenderTreeBuilder.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Linq.Expressions;
using shared;
using manager.client.Templates;
using manager.client.Shared;
using DevExpress.Blazor;
using System.Globalization;



namespace manager.client.Pages
{
    [Route("/reports")]
    public class ReportsPage : ComponentBase, IDisposable
    {
        [Inject]
        NavigationManager UriHelper { get; set; } = null!;

        [Inject]
        LocalStorage storage { get; set; } = null!;

        [Inject]
        IManagerRepository repository { get; set; } = null!;

        /// <summary>
        /// Null until a row is clicked; BuildContent checks it before building the detail card, and
        /// the parameter editors write their values into its parameters.
        /// </summary>
        private Report Selected { get; set; } = null!;
        /// <summary>
        /// Null means the list has not arrived yet, and BuildContent then shows a Loading row
        /// instead of names. If GetReports throws, it stays null and the spinner stays.
        /// </summary>
        private List<Report> Reports = null!;
        public void Dispose()
        {
        }

        /// <summary>
        /// Wraps the page content in PageTemplate, passing the title text and BuildContent as the
        /// template's Content parameter.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTemplate>(0);
            builder.AddComponentParameter(1, "TitleText", "Отчеты");
            // The method group becomes a RenderFragment that PageTemplate invokes while rendering,
            // so each render reads the current Reports and Selected.
            builder.AddAttribute(2, "Content", (RenderFragment)BuildContent);
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds a two-column Bootstrap row: the report table on the left and the detail card on
        /// the right.
        /// </summary>
        private void BuildContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "col-sm-6");
            builder.OpenElement(4, "table");
            builder.AddAttribute(5, "class", "table table-striped table-bordered selectable");
            builder.AddAttribute(6, "style", "width:100%");
            builder.AddMarkupContent(7, "<thead><tr><th>Наименование</th></tr></thead>");
            builder.OpenElement(8, "tbody");
            if (Reports == null)
            {
                builder.OpenElement(9, "tr");
                builder.OpenElement(10, "td");
                builder.OpenComponent<Loading>(11);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // Counting starts at 1, so the first row is "odd", the second "even", the third
                // "odd" again.
                int rowNumber = 1;
                foreach (var report in Reports)
                {
                    var rowClass = rowNumber % 2 == 0 ? "even" : "odd";
                    // Only the clicked report itself is highlighted, even when others share its
                    // Type.
                    if (report == Selected)
                    {
                        rowClass += " selected";
                    }

                    // Sequence numbers 12 to 17 repeat on every loop pass; fixed numbers let the
                    // renderer match each row's elements between renders.
                    builder.OpenElement(12, "tr");
                    builder.AddAttribute(13, "role", "row");
                    builder.AddAttribute(14, "class", rowClass);
                    // Each foreach pass has its own report variable, so every row's click handler
                    // selects the report of that row.
                    builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnReportClick(report)));
                    builder.OpenElement(16, "td");
                    builder.AddContent(17, report.Name);
                    builder.CloseElement();
                    builder.CloseElement();
                    rowNumber++;
                }
            }
            // Closes tbody, table and the left column, in that order.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "col-sm-6");
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "card");
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "card-body");
            // With no selection the card body renders empty.
            if (Selected != null)
            {
                // The region gives BuildSelectedReport its own sequence numbers starting at 0, so
                // they cannot clash with the numbers used in this method.
                builder.OpenRegion(24);
                BuildSelectedReport(builder);
                builder.CloseRegion();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Renders the selected report as a flush list group: name, description, the parameter rows
        /// if any, then the submit button.
        /// </summary>
        private void BuildSelectedReport(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "ul");
            builder.AddAttribute(1, "class", "list-group list-group-flush");

            builder.OpenElement(2, "li");
            builder.AddAttribute(3, "class", "d-flex justify-content-between lh-condensed");
            builder.AddMarkupContent(4, "<div><span>Отчет</span></div>");
            builder.OpenElement(5, "strong");
            builder.AddContent(6, Selected.Name);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(7, "li");
            builder.AddAttribute(8, "class", "d-flex justify-content-between lh-condensed");
            builder.AddMarkupContent(9, "<div><span>Описание</span></div>");
            builder.OpenElement(10, "div");
            builder.AddContent(11, Selected.Description);
            builder.CloseElement();
            builder.CloseElement();

            // A report with null Parameters gets no "Параметры" header and no editors, but the
            // button is still rendered.
            if (Selected.Parameters != null)
            {
                builder.AddMarkupContent(12, "<li class=\"d-flex justify-content-between lh-condensed my-2\"><strong>Параметры</strong></li>");
                foreach (var parameter in Selected.Parameters)
                {
                    // The id comes from Order; for example Order 3 gives "parameterCheck3". The
                    // label's for attribute points at it, so clicking the title toggles the
                    // checkbox.
                    var checkId = "parameterCheck" + parameter.Order.ToString();

                    builder.OpenElement(13, "li");
                    builder.AddAttribute(14, "class", "d-flex justify-content-start lh-condensed");
                    builder.OpenElement(15, "div");
                    builder.AddAttribute(16, "class", "input-group mb-3 no-gutters");

                    builder.OpenElement(17, "div");
                    builder.AddAttribute(18, "class", "input-group-prepend custom-control custom-checkbox form-control col-sm pl-4");
                    builder.OpenElement(19, "input");
                    builder.AddAttribute(20, "type", "checkbox");
                    builder.AddAttribute(21, "class", "custom-control-input");
                    builder.AddAttribute(22, "id", checkId);
                    builder.AddAttribute(23, "checked", BindConverter.FormatValue(parameter.Setted));
                    // The binder converts the checkbox state to a bool and stores it in Setted.
                    // SetUpdatesAttributeName marks "checked" as the attribute this event changes,
                    // so the renderer keeps the DOM in step, as @bind would.
                    builder.AddAttribute(24, "onchange", EventCallback.Factory.CreateBinder(this, value => parameter.Setted = value, parameter.Setted));
                    builder.SetUpdatesAttributeName("checked");
                    builder.CloseElement();
                    builder.OpenElement(25, "label");
                    builder.AddAttribute(26, "class", "custom-control-label ml-2");
                    builder.AddAttribute(27, "for", checkId);
                    builder.AddContent(28, parameter.Title);
                    builder.CloseElement();
                    builder.CloseElement();

                    // Another region, so the editor's sequence numbers restart at 0 independently
                    // of this loop.
                    builder.OpenRegion(29);
                    BuildParameterEditor(builder, parameter);
                    builder.CloseRegion();

                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            builder.OpenElement(30, "li");
            builder.AddAttribute(31, "class", "d-flex justify-content-right lh-condensed");
            builder.OpenElement(32, "div");
            builder.OpenElement(33, "button");
            builder.AddAttribute(34, "class", "btn btn-success");
            builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, showHtml));
            builder.AddMarkupContent(36, "Сформировать");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Emits one editor for the parameter's Type, each case using its own range of sequence
        /// numbers. A Type not listed in the switch renders no editor.
        /// </summary>
        private void BuildParameterEditor(RenderTreeBuilder builder, ReportParameter parameter)
        {
            switch (parameter.Type)
            {
                case ReportParameterType.String:
                    builder.OpenElement(0, "input");
                    builder.AddAttribute(1, "type", "text");
                    builder.AddAttribute(2, "class", "form-control col-sm pl-2");
                    builder.AddAttribute(3, "value", BindConverter.FormatValue(parameter.StringValue));
                    builder.AddAttribute(4, "onchange", EventCallback.Factory.CreateBinder(this, value => parameter.StringValue = value, parameter.StringValue));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    break;
                case ReportParameterType.Int:
                    builder.OpenElement(5, "input");
                    builder.AddAttribute(6, "type", "number");
                    builder.AddAttribute(7, "class", "form-control col-sm pl-2");
                    // InvariantCulture keeps "." as the decimal separator, which a number input
                    // expects whatever the current culture is. The same binder parses the typed
                    // text back.
                    builder.AddAttribute(8, "value", BindConverter.FormatValue(parameter.IntValue, CultureInfo.InvariantCulture));
                    builder.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder(this, value => parameter.IntValue = value, parameter.IntValue, CultureInfo.InvariantCulture));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    break;
                case ReportParameterType.Time:
                    // A DevExpress date editor bound through the Date, DateChanged and
                    // DateExpression triple. The "u" format shows the universal sortable pattern,
                    // year first with a trailing Z.
                    builder.OpenComponent<DxDateEdit<DateTime>>(10);
                    builder.AddAttribute(11, "CssClass", "ml-3");
                    builder.AddAttribute(12, "NullText", "Время начала");
                    builder.AddAttribute(13, "DisplayFormat", "u");
                    builder.AddAttribute(14, "Date", parameter.TimeValueEdit);
                    // DateChanged writes the picked value back to TimeValueEdit; without it the
                    // editor would not update the parameter.
                    builder.AddAttribute(15, "DateChanged", EventCallback.Factory.Create<DateTime>(this, value => parameter.TimeValueEdit = value));
                    builder.AddAttribute(16, "DateExpression", (Expression<Func<DateTime>>)(() => parameter.TimeValueEdit));
                    builder.CloseComponent();
                    break;
                case ReportParameterType.Date:
                    builder.OpenElement(17, "input");
                    builder.AddAttribute(18, "type", "date");
                    builder.AddAttribute(19, "class", "form-control col-sm pl-2");
                    // A date input only accepts values written as yyyy-MM-dd, so the same pattern
                    // is used to format the value and to parse the change. Like the Time case, it
                    // edits TimeValueEdit.
                    builder.AddAttribute(20, "value", BindConverter.FormatValue(parameter.TimeValueEdit, "yyyy-MM-dd", CultureInfo.InvariantCulture));
                    builder.AddAttribute(21, "onchange", EventCallback.Factory.CreateBinder(this, value => parameter.TimeValueEdit = value, parameter.TimeValueEdit, "yyyy-MM-dd", CultureInfo.InvariantCulture));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    break;
                case ReportParameterType.Decimal:
                    builder.OpenElement(22, "input");
                    builder.AddAttribute(23, "type", "number");
                    builder.AddAttribute(24, "class", "form-control col-sm pl-2");
                    builder.AddAttribute(25, "value", BindConverter.FormatValue(parameter.DecimalValue, CultureInfo.InvariantCulture));
                    builder.AddAttribute(26, "onchange", EventCallback.Factory.CreateBinder(this, value => parameter.DecimalValue = value, parameter.DecimalValue, CultureInfo.InvariantCulture));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    break;
                case ReportParameterType.Bool:
                    // A different prefix from the Setted checkbox id, so a Bool parameter's two
                    // checkboxes, both derived from the same Order, get distinct ids.
                    var valueId = "parameterValue" + parameter.Order.ToString();
                    builder.OpenElement(27, "div");
                    builder.AddAttribute(28, "class", "custom-control custom-checkbox form-control col-sm pl-4");
                    builder.OpenElement(29, "input");
                    builder.AddAttribute(30, "type", "checkbox");
                    builder.AddAttribute(31, "class", "custom-control-input");
                    builder.AddAttribute(32, "id", valueId);
                    builder.AddAttribute(33, "checked", BindConverter.FormatValue(parameter.BoolValue));
                    builder.AddAttribute(34, "onchange", EventCallback.Factory.CreateBinder(this, value => parameter.BoolValue = value, parameter.BoolValue));
                    builder.SetUpdatesAttributeName("checked");
                    builder.CloseElement();
                    builder.OpenElement(35, "label");
                    builder.AddAttribute(36, "class", "custom-control-label ml-2");
                    builder.AddAttribute(37, "for", valueId);
                    builder.AddContent(38, parameter.Title);
                    builder.CloseElement();
                    builder.CloseElement();
                    break;
                case ReportParameterType.Select:
                    // The select's value is matched against the option values, so the option whose
                    // Id equals IntValue appears selected. Choosing another option parses its Id
                    // back into IntValue.
                    builder.OpenElement(39, "select");
                    builder.AddAttribute(40, "class", "form-control col-sm");
                    builder.AddAttribute(41, "value", BindConverter.FormatValue(parameter.IntValue));
                    builder.AddAttribute(42, "onchange", EventCallback.Factory.CreateBinder(this, value => parameter.IntValue = value, parameter.IntValue));
                    builder.SetUpdatesAttributeName("value");
                    // SelectList is enumerated without a null check, so a Select parameter must
                    // carry a list.
                    foreach (var option in parameter.SelectList)
                    {
                        builder.OpenElement(43, "option");
                        builder.AddAttribute(44, "value", option.Id);
                        builder.AddContent(45, option.Name);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    break;
            }
        }

        /// <summary>
        /// Loads the report list once, when the page is first initialised.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await refreshReportList();
        }

        /// <summary>
        /// Replaces Reports with the repository's list. On an exception it writes only the message
        /// to the console and leaves Reports as it was.
        /// </summary>
        private async Task refreshReportList()
        {
            try
            {
                Reports = await repository.GetReports();
                // Asks for a re-render so the table swaps the Loading row for the report names.
                StateHasChanged();
            }
            catch (Exception e)
            {

                Console.WriteLine("refreshReportList error " + e.Message);
            }
        }

        /// <summary>
        /// Sets the clicked report as the selection and re-renders, so the row highlight and the
        /// detail card follow it.
        /// </summary>
        private async Task OnReportClick(Report report)
        {
            Selected = report;
            StateHasChanged();
        }

        /// <summary>
        /// Does nothing without a selection. Otherwise it assigns the report, including the
        /// parameter values edited on this page, to storage.Report, where the target page can pick
        /// it up.
        /// </summary>
        private async Task showHtml()
        {
            if (Selected != null)
            {
                storage.Report = Selected;
                // Reports of type invest open /reportinvest; every other type opens /report.
                if (Selected.Type == ReportType.invest)
                {
                    // Passing false for forceLoad keeps navigation inside the client-side router
                    // instead of reloading the page from the server.
                    UriHelper.NavigateTo("/reportinvest", false);
                }
                else
                {
                    UriHelper.NavigateTo("/report", false);

                }

            }
        }
    }
}
