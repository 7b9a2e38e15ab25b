/*
 * Shows a generated investment report as a pivot table, with filter inputs that edit the report's
 * parameters in place. On start the page takes the report stored in LocalStorage and asks the
 * repository to generate it. Each result is linked cell to column, then written back to storage
 * and kept in `Report`. The filter panel, the update button and the toggles all change
 * `Report.Parameters` by position and share the `answer` field, which decides between the loading,
 * error and table views. A link cell opens the captured InvestReportDetails component through
 * `openLink`.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using manager.client.Shared;
using manager.client.Templates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using shared;

namespace manager.client.Pages
{
    /// <summary>
    /// Routed Blazor page whose markup is built by hand in BuildRenderTree rather than from a Razor
    /// template.
    /// </summary>
    [Route("/reportinvest")]
    public class ReportInvestPage : ComponentBase, IDisposable
    {
        [Inject]
        private NavigationManager UriHelper { get; set; }
        [Inject]
        LocalStorage storage { get; set; }
        [Inject]
        IManagerRepository repository { get; set; }

        /// <summary>
        /// Last repository result. It stays null until the first generation call returns, which
        /// keeps the page in its loading view. A nonzero Code marks a failure that renderContent
        /// shows as an error card.
        /// </summary>
        private templates.Result<shared.Report> answer;

        public void Dispose()
        {
        }

        /// <summary>
        /// Starts from the stored report so the page reopens with the last used parameters, then
        /// regenerates it from the repository.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            Report = storage.Report;
            await updateReport();
        }

        /// <summary>
        /// A row is visible when the report is not grouped or the row has no group (GroupID 0).
        /// Otherwise its own group must be expanded and, recursively, visible too. Example: a row
        /// in group B, which sits inside a collapsed group A, is hidden even when B is expanded.
        /// </summary>
        protected bool rowVisible(ReportRow row)
        {
            if (!Report.Grouped || row.GroupID == 0)
                return true;
            return row.Group.Expanded && rowVisible(row.Group);
        }

        /// <summary>
        /// Builds a cell's CSS class from the column's own class. The first column of a grouped
        /// report is right-aligned, and Sum and SumRatio columns get an extra " sum" class; every
        /// other type adds nothing.
        /// </summary>
        private string tdClass(int i)
        {
            string s = Report.Cols[i].CssClass;
            if (i == 0 && Report.Grouped)
                s += " text-right";
            switch (Report.Cols[i].Type)
            {
                case ReportColumnType.Sum:
                case ReportColumnType.SumRatio:
                    s += " sum";
                    break;
                case ReportColumnType.Percent:
                    break;
                case ReportColumnType.Checkbox:
                    break;
            }
            return s;
        }

        /// <summary>
        /// Current report definition and data. It is replaced by each successful generation, so
        /// parameter edits made through the inputs go to the repository with the next update.
        /// </summary>
        private Report Report { get; set; }

        /// <summary>
        /// Generates the report from the current parameters and shares it with storage and the
        /// view; it is also the update button's click handler.
        /// </summary>
        private async Task updateReport()
        {
            try
            {
                // `answer` is set before the code check, so a failed call still reaches
                // renderContent and shows its error card.
                answer = await repository.GenerateReport(Report);

                // A nonzero code is turned into an exception so it skips the update below and only
                // reaches the console log.
                if (answer.Code != 0)
                    throw new System.Exception($"{answer.Code} {answer.Description}");

                // Cells are tied to columns purely by index: cell i of every row takes column i,
                // which the header and body rendering later read through `cell.Column.Type`.
                foreach (var row in answer.Value.Rows)
                {
                    for (int i = 0; i < row.Cells.Count; i++)
                    {
                        row.Cells[i].Column = answer.Value.Cols[i];
                    }
                }
                Report = answer.Value;
                // Saved to storage so a later visit starts from this generated report and its
                // parameters.
                storage.Report = Report;
                StateHasChanged();
            }
            catch (System.Exception ex)
            {
                // Failures are only logged; `Report` and storage keep their previous values.
                System.Console.WriteLine("refreshReportList error " + ex.Message);
            }
        }

        /// <summary>
        /// Sets the period toggle (parameter 3) to 1, 2 or 3. The click re-renders the toggles, but
        /// the report only changes after the update button is pressed.
        /// </summary>
        private void select(int group)
        {
            Report.Parameters[3].IntValue = group;
        }
        /// <summary>
        /// Sets the order toggle (parameter 4) to 1 or 2; like `select`, it takes effect on the
        /// next update.
        /// </summary>
        private void selectOrder(int order)
        {
            Report.Parameters[4].IntValue = order;
        }

        /// <summary>
        /// Filled by the component reference capture in BuildRenderTree, so it is only set once the
        /// page has rendered.
        /// </summary>
        InvestReportDetails details;
        /// <summary>
        /// Passed to each LinkObj as its Action and forwards the url and extent to the details
        /// component.
        /// </summary>
        private async Task openLink(string url, object extent)
        {
            await details.Open(url, extent);
        }

        /// <summary>
        /// Wraps the report content in PageTemplate, using the report name in the title or fallback
        /// text when no report is loaded, and then adds the details component whose reference is
        /// captured into `details`.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTemplate>(0);
            builder.AddComponentParameter(1, "TitleText", "Отчет " + (Report == null ? "Не выбран" : Report.Name));
            builder.AddAttribute(2, "Content", (RenderFragment)renderContent);
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\n");
            builder.OpenComponent<InvestReportDetails>(4);
            builder.AddComponentReferenceCapture(5, value => details = (InvestReportDetails)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders three views in order: the filter panel when parameters exist, then loading, then
        /// an error card or the table. The first two of those return early.
        /// </summary>
        private void renderContent(RenderTreeBuilder builder)
        {
            // Parameters are read by position: 0 and 1 are text fields, 2 is an integer field, 3
            // is the period toggle and 4 is the order toggle.
            if (Report?.Parameters?.Count > 3)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "form-inline mb-3");

                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "input-group");
                builder.AddMarkupContent(4, "<div class=\"input-group-prepend\"><span class=\"input-group-text\">Начало</span></div>");
                builder.OpenElement(5, "input");
                builder.AddAttribute(6, "type", "text");
                builder.AddAttribute(7, "class", "form-control");
                builder.AddAttribute(8, "style", "max-width:150px");
                builder.AddAttribute(9, "value", BindConverter.FormatValue(Report.Parameters[0].StringValue));
                // The binder writes the typed text straight back into the parameter on change.
                // SetUpdatesAttributeName tells the renderer that this event updates `value`, so
                // the browser's value is not overwritten on re-render.
                builder.AddAttribute(10, "onchange", EventCallback.Factory.CreateBinder(this, value => Report.Parameters[0].StringValue = value, Report.Parameters[0].StringValue));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "input-group ml-3");
                builder.AddMarkupContent(13, "<div class=\"input-group-prepend\"><span class=\"input-group-text\">Конец</span></div>");
                builder.OpenElement(14, "input");
                builder.AddAttribute(15, "type", "text");
                builder.AddAttribute(16, "class", "form-control");
                builder.AddAttribute(17, "style", "max-width:150px");
                builder.AddAttribute(18, "value", BindConverter.FormatValue(Report.Parameters[1].StringValue));
                builder.AddAttribute(19, "onchange", EventCallback.Factory.CreateBinder(this, value => Report.Parameters[1].StringValue = value, Report.Parameters[1].StringValue));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "input-group ml-3");
                builder.AddMarkupContent(22, "<div class=\"input-group-prepend\"><span class=\"input-group-text\">Столбцов</span></div>");
                builder.OpenElement(23, "input");
                builder.AddAttribute(24, "type", "number");
                builder.AddAttribute(25, "class", "form-control");
                builder.AddAttribute(26, "style", "max-width:80px");
                builder.AddAttribute(27, "value", BindConverter.FormatValue(Report.Parameters[2].IntValue, CultureInfo.InvariantCulture));
                // The integer is formatted and parsed with the invariant culture, as a number
                // input expects, whatever the user's locale.
                builder.AddAttribute(28, "onchange", EventCallback.Factory.CreateBinder(this, value => Report.Parameters[2].IntValue = value, Report.Parameters[2].IntValue, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "btn-group btn-group-toggle direct-buttons ml-3");
                builder.AddAttribute(31, "data-toggle", "buttons");
                renderToggle(builder, 32, "option1", "День", Report.Parameters[3].IntValue == 1, () => select(1));
                renderToggle(builder, 33, "option2", "Неделя", Report.Parameters[3].IntValue == 2, () => select(2));
                renderToggle(builder, 34, "option3", "Месяц", Report.Parameters[3].IntValue == 3, () => select(3));
                builder.CloseElement();

                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "btn-group btn-group-toggle direct-buttons ml-3");
                builder.AddAttribute(37, "data-toggle", "buttons");
                renderToggle(builder, 38, "option1", "3.2.1", Report.Parameters[4].IntValue == 1, () => selectOrder(1));
                renderToggle(builder, 39, "option2", "1.2.3", Report.Parameters[4].IntValue == 2, () => selectOrder(2));
                builder.CloseElement();

                builder.OpenElement(40, "button");
                builder.AddAttribute(41, "class", "btn btn-primary ml-3");
                // Regenerates the report with the parameters as currently edited.
                builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, updateReport));
                builder.AddMarkupContent(43, "Обновить");
                builder.CloseElement();

                builder.CloseElement();
            }

            // No answer yet means the first generation call is still pending.
            if (answer == null)
            {
                builder.OpenComponent<Loading>(44);
                builder.CloseComponent();
                return;
            }

            // The error card shows the repository's code and description; the table is not drawn.
            if (answer.Code != 0)
            {
                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "class", "card");
                builder.OpenElement(47, "div");
                builder.AddAttribute(48, "class", "card-body");
                builder.AddMarkupContent(49, "<h6 class=\"card-title\">Ошибка формирования отчета</h6>");
                builder.OpenElement(50, "p");
                builder.AddAttribute(51, "class", "card-text");
                builder.AddContent(52, answer.Code);
                builder.AddContent(53, " ");
                builder.AddContent(54, answer.Description);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(55, "<div></div>");
                builder.CloseElement();
                return;
            }

            // The table is transposed: each selected report row becomes a table column, and each
            // report column after the first becomes a table row.
            if (Report?.Cols?.Count > 0 && Report?.Rows?.Count > 0)
            {
                // Only group rows at the deepest group level become table columns. Example: with
                // group rows at levels 0, 1 and 2, only the level-2 ones are shown. A report with
                // no group rows uses every row.
                List<ReportRow> columns = Report.Rows.Where(r => r.IsGroup).ToList();
                if (columns.Count == 0)
                {
                    columns = Report.Rows;
                }
                else
                {
                    int lvl = columns.Max(r => r.GroupLevel);
                    columns = columns.Where(r => r.GroupLevel == lvl).ToList();
                }

                builder.OpenElement(56, "div");
                builder.AddAttribute(57, "class", "d-flex flex-fill");
                // The width cap and the horizontal overflow let a report with many columns scroll
                // sideways instead of stretching the page.
                builder.AddAttribute(58, "style", "max-width: calc(100vw - 90px);");
                builder.OpenElement(59, "div");
                builder.AddAttribute(60, "class");
                builder.AddAttribute(61, "style", "overflow-x:auto");
                builder.OpenElement(62, "table");
                builder.AddAttribute(63, "class", "table table-bordered report-invest-table");

                builder.OpenElement(64, "thead");
                builder.OpenElement(65, "tr");
                builder.AddMarkupContent(66, "<th>Период</th>");
                // The header cell of each table column is that row's first cell, rendered by its
                // column type but always classed as column 0.
                foreach (var column in columns)
                {
                    var cell = column.Cells[0];
                    switch (cell.Column.Type)
                    {
                        case ReportColumnType.Checkbox:
                            builder.OpenElement(67, "th");
                            builder.AddAttribute(68, "scope", "col");
                            builder.AddAttribute(69, "class", tdClass(0));
                            builder.OpenElement(70, "input");
                            builder.AddAttribute(71, "type", "checkbox");
                            // The checkbox is ticked when the cell text reads true or 1.
                            builder.AddAttribute(72, "checked", ReportPage.isChecked(cell.Text));
                            builder.AddAttribute(73, "disabled");
                            builder.CloseElement();
                            builder.CloseElement();
                            break;
                        case ReportColumnType.Link:
                            builder.OpenElement(74, "th");
                            builder.AddAttribute(75, "scope", "col");
                            builder.AddAttribute(76, "class", tdClass(0));
                            if (cell.Link == null)
                                builder.AddContent(77, cell.Text);
                            else
                                builder.AddContent(78, ObjectLinkExt.HLink(cell.Link, cell.Text));
                            builder.CloseElement();
                            break;
                        default:
                            builder.OpenElement(79, "th");
                            builder.AddAttribute(80, "scope", "col");
                            builder.AddAttribute(81, "class", tdClass(0));
                            builder.AddContent(82, cell.Text);
                            builder.CloseElement();
                            break;
                    }
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(83, "tbody");
                // Starts at 1 because column 0 already serves as the header row.
                for (int s = 1; s < Report.Cols.Count; s++)
                {
                    // Inserts a shaded, empty separator row, spanning the label column plus every
                    // data column, before these column indices.
                    if (s == 4 || s == 8 || s == 14 || s == 17)
                    {
                        builder.OpenElement(84, "tr");
                        builder.AddAttribute(85, "class");
                        builder.AddAttribute(86, "style", "background-color:rgba(0,0,0,.05);");
                        builder.OpenElement(87, "td");
                        builder.AddAttribute(88, "colspan", columns.Count + 1);
                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    builder.OpenElement(89, "tr");
                    builder.AddAttribute(90, "role", "row");
                    builder.AddAttribute(91, "class", "report-line");
                    // The row label is the column's title, with its description as a hover
                    // tooltip.
                    builder.OpenElement(92, "th");
                    builder.AddAttribute(93, "scope", "row");
                    builder.AddAttribute(94, "title", Report.Cols[s].Description);
                    builder.AddAttribute(95, "class", "text-nowrap");
                    builder.AddContent(96, Report.Cols[s].Title);
                    builder.CloseElement();

                    foreach (var row in columns)
                    {
                        // Reads the cell at the same index as the current report column, relying
                        // on the cell-to-column linking done in updateReport.
                        var cell = row.Cells[s];
                        switch (cell.Column.Type)
                        {
                            case ReportColumnType.Checkbox:
                                builder.OpenElement(97, "td");
                                builder.AddAttribute(98, "class", tdClass(s));
                                builder.OpenElement(99, "input");
                                builder.AddAttribute(100, "type", "checkbox");
                                builder.AddAttribute(101, "checked", ReportPage.isChecked(cell.Text));
                                builder.AddAttribute(102, "disabled");
                                builder.CloseElement();
                                builder.CloseElement();
                                break;
                            case ReportColumnType.Link:
                                builder.OpenElement(103, "td");
                                builder.AddAttribute(104, "class", tdClass(s));
                                if (cell.Link == null)
                                {
                                    builder.AddContent(105, cell.Text);
                                }
                                else
                                {
                                    // Link cells with a target go through LinkObj, which gets
                                    // `openLink` as its action and the cell text as both name and
                                    // extent.
                                    builder.OpenComponent<LinkObj>(106);
                                    builder.AddComponentParameter(107, "Link", cell.Link);
                                    builder.AddComponentParameter(108, "Name", cell.Text);
                                    builder.AddComponentParameter(109, "Action", new Func<string, object, Task>(openLink));
                                    builder.AddComponentParameter(110, "Extent", cell.Text);
                                    builder.CloseComponent();
                                }
                                builder.CloseElement();
                                break;
                            default:
                                builder.OpenElement(111, "td");
                                // Cells of group rows are drawn bold; cells of plain rows only get
                                // a trailing space after the class.
                                builder.AddAttribute(112, "class", tdClass(s) + " " + (row.IsGroup ? "font-weight-bold" : ""));
                                builder.AddContent(113, cell.Text);
                                builder.CloseElement();
                                break;
                        }
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Draws one button-styled toggle label that runs `onClick` when clicked and carries the
        /// "active" class when `active` is true. OpenRegion gives each call its own sequence
        /// numbering, so the inner numbers 0–4 do not clash between toggles rendered at different
        /// outer sequences.
        /// </summary>
        private void renderToggle(RenderTreeBuilder builder, int sequence, string optionId, string caption, bool active, Action onClick)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "label");
            builder.AddAttribute(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(2, "class", "btn btn-outline-secondary " + (active ? "active" : ""));
            builder.AddMarkupContent(3, $"<input type=\"radio\" name=\"options\" id=\"{optionId}\" autocomplete=\"off\">");
            builder.AddMarkupContent(4, $"<span>{caption}</span>");
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
