/*
 * Renders a generated report as a Bootstrap-styled HTML table inside the page template. On
 * initialisation the report definition held in local storage is sent to the repository. Each
 * returned cell is then linked to its column by position, and the result replaces Report and
 * triggers a render. Until the answer arrives a loading component is shown, and a nonzero answer
 * code shows an error card instead. The table is drawn either transposed, with group rows turned
 * into columns, or row by row with collapsible groups whose Expanded flags live on the row objects
 * and are re-read by rowVisible on every render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Linq;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using manager.client.Templates;
using Microsoft.AspNetCore.Components.Web;

namespace manager.client.Pages
{
    /// <summary>
    /// The route attribute maps /report to this component. The render tree is built by hand, so
    /// each builder call carries a fixed literal sequence number, repeated across loop iterations,
    /// which the diffing uses to match frames between renders.
    /// </summary>
    [Route("/report")]
    public class ReportPage:ComponentBase, IDisposable
    {
        [Inject] NavigationManager UriHelper { get; set; }
        /// <summary>
        /// Supplies the report definition that OnInitializedAsync sends to the repository.
        /// </summary>
        [Inject] LocalStorage storage { get; set; }
        [Inject] IManagerRepository repository { get; set; }
        /// <summary>
        /// Assigned only by updateReport; renderContent chooses between loading, error and table
        /// views from it.
        /// </summary>
        templates.Result<shared.Report> answer;
        /// <summary>
        /// Starts as the copy from storage and is replaced by the generated report on success, so
        /// the title can change once loading finishes.
        /// </summary>
        shared.Report Report { get; set; }

        /// <summary>
        /// Passes renderContent as the template's Content fragment, so the template decides where
        /// the body sits; the title uses a fixed placeholder while Report is null.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTemplate>(0);
            builder.AddComponentParameter(1, "TitleText", "Отчет " + (Report == null ? "Не выбран" : Report.Name));
            builder.AddAttribute(2, "Content", (RenderFragment)renderContent);
            builder.CloseComponent();
        }

        void renderContent(RenderTreeBuilder builder)
        {
            // Null here means GenerateReport has not yet returned a result.
            if (answer == null)
            {
                builder.OpenComponent<manager.client.Shared.Loading>(3);
                builder.CloseComponent();
                return;
            }
            // Code and description are added as plain text content, not markup.
            if (answer.Code != 0)
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "card");
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "card-body");
                builder.AddMarkupContent(8, "<h6 class=\"card-title\">Ошибка формирования отчета</h6>");
                builder.OpenElement(9, "p");
                builder.AddAttribute(10, "class", "card-text");
                builder.AddContent(11, answer.Code);
                builder.AddContent(12, " ");
                builder.AddContent(13, answer.Description);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(14, "<div></div>");
                builder.CloseElement();
                return;
            }
            // The null-conditional comparisons are false for a null Report, Cols or Rows, so
            // nothing is drawn instead of throwing; a table needs at least one column and one row.
            if (!(Report?.Cols?.Count > 0) || !(Report?.Rows?.Count > 0))
            {
                return;
            }

            // Transposed layout: chosen report rows become table columns, and report columns
            // become table rows.
            if (Report.Transponsed)
            {
                // Only group rows at the deepest level become columns, or every row if there are
                // no groups. Example: group levels 1, 1, 2, 2 give two columns from the level-2
                // rows.
                List<shared.ReportRow> columns = Report.Rows.Where(r => r.IsGroup).ToList();
                if (columns.Count == 0)
                {
                    columns = Report.Rows;
                }
                else
                {
                    int lvl = columns.Max(r => r.GroupLevel);
                    columns = columns.Where(r => r.GroupLevel == lvl).ToList();
                }

                builder.OpenElement(15, "table");
                builder.AddAttribute(16, "class", "table table-striped table-bordered");
                builder.AddAttribute(17, "style", "width:fit-content;");
                builder.OpenElement(18, "thead");
                builder.OpenElement(19, "tr");
                // Empty corner cell above the column of row titles.
                builder.AddMarkupContent(20, "<th></th>");
                foreach (var column in columns)
                {
                    // Cell 0 of each chosen row is its heading; header cells take column 0's
                    // classes from tdClass(0).
                    var cell = column.Cells[0];
                    switch (cell.Column.Type)
                    {
                        case shared.ReportColumnType.CHECK_BOX:
                            builder.OpenElement(21, "th");
                            builder.AddAttribute(22, "scope", "col");
                            builder.AddAttribute(23, "class", tdClass(0));
                            builder.OpenElement(24, "input");
                            builder.AddAttribute(25, "type", "checkbox");
                            builder.AddAttribute(26, "checked", isChecked(cell.Text));
                            builder.AddAttribute(27, "disabled");
                            builder.CloseElement();
                            builder.CloseElement();
                            break;
                        case shared.ReportColumnType.LINK:
                            builder.OpenElement(28, "th");
                            builder.AddAttribute(29, "scope", "col");
                            builder.AddAttribute(30, "class", tdClass(0));
                            if (cell.Link == null)
                            {
                                builder.AddContent(31, cell.Text);
                            }
                            else
                            {
                                builder.AddContent(32, ObjectLinkExt.HLink(cell.Link, cell.Text));
                            }
                            builder.CloseElement();
                            break;
                        default:
                            builder.OpenElement(33, "th");
                            builder.AddAttribute(34, "scope", "col");
                            builder.AddAttribute(35, "class", tdClass(0));
                            builder.AddContent(36, cell.Text);
                            builder.CloseElement();
                            break;
                    }
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(38, "tbody");
                // Index 0 was used for the header, so body rows start at 1, and every chosen row
                // needs at least Cols.Count cells. Example: columns Name, Jan, Feb give two body
                // rows, Jan and Feb, reading cell 1 and cell 2 of each chosen row.
                for (int s = 1; s < Report.Cols.Count; s++)
                {
                    builder.OpenElement(39, "tr");
                    builder.AddAttribute(40, "role", "row");
                    // Striping follows the column index s, so the first body row (s = 1) is odd.
                    builder.AddAttribute(41, "class", s % 2 == 0 ? "even" : "odd");
                    builder.OpenElement(42, "th");
                    builder.AddAttribute(43, "scope", "row");
                    builder.AddContent(44, Report.Cols[s].Title);
                    builder.CloseElement();
                    foreach (var column in columns)
                    {
                        var cell = column.Cells[s];
                        switch (cell.Column.Type)
                        {
                            case shared.ReportColumnType.CHECK_BOX:
                                builder.OpenElement(45, "td");
                                builder.AddAttribute(46, "class", tdClass(s));
                                builder.OpenElement(47, "input");
                                builder.AddAttribute(48, "type", "checkbox");
                                builder.AddAttribute(49, "checked", isChecked(cell.Text));
                                builder.AddAttribute(50, "disabled");
                                builder.CloseElement();
                                builder.CloseElement();
                                break;
                            case shared.ReportColumnType.LINK:
                                builder.OpenElement(51, "td");
                                builder.AddAttribute(52, "class", tdClass(s));
                                if (cell.Link == null)
                                {
                                    builder.AddContent(53, cell.Text);
                                }
                                else
                                {
                                    builder.AddContent(54, ObjectLinkExt.HLink(cell.Link, cell.Text));
                                }
                                builder.CloseElement();
                                break;
                            default:
                                builder.OpenElement(55, "td");
                                // Text values taken from a group row are bolded.
                                builder.AddAttribute(56, "class", tdClass(s) + " " + (column.IsGroup ? "font-weight-bold" : ""));
                                builder.AddContent(57, cell.Text);
                                builder.CloseElement();
                                break;
                        }
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                return;
            }

            // Normal layout: one table row per visible report row.
            builder.OpenElement(58, "table");
            builder.AddAttribute(59, "class", "table table-striped table-bordered");
            builder.AddAttribute(60, "style", "width:fit-content;");
            builder.OpenElement(61, "thead");
            builder.OpenElement(62, "tr");
            if (Report.Cols.Count > 0)
            {
                for (int x = 0; x < Report.Cols.Count; x++)
                {
                    // In a grouped report the first header cell holds the expand-all and
                    // collapse-all icons instead of a title; both call setExpand.
                    if (Report.Grouped && x == 0)
                    {
                        builder.OpenElement(63, "th");
                        builder.AddAttribute(64, "class", "d-flex justify-content-end");
                        builder.OpenElement(65, "i");
                        builder.AddAttribute(66, "class", "material-icons report-group");
                        builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => setExpand(true)));
                        builder.AddContent(68, "add_circle_outline");
                        builder.CloseElement();
                        builder.AddMarkupContent(69, " ");
                        builder.OpenElement(70, "i");
                        builder.AddAttribute(71, "class", "material-icons report-group");
                        builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => setExpand(false)));
                        builder.AddContent(73, "remove_circle_outline");
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(74, "th");
                        builder.AddContent(75, Report.Cols[x].Title);
                        builder.CloseElement();
                    }
                }
            }
            else
            {
                builder.AddMarkupContent(76, "<th></th>");
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(78, "tbody");
            if (Report.Rows.Count > 0)
            {
                // y counts only rows actually drawn, so even/odd striping alternates over visible
                // rows and hidden rows leave no gaps in the pattern.
                int y = 1;
                foreach (var row in Report.Rows)
                {
                    // Rows inside a collapsed group, at any ancestor level, are skipped entirely.
                    if (!rowVisible(row))
                    {
                        continue;
                    }
                    builder.OpenElement(79, "tr");
                    builder.AddAttribute(80, "role", "row");
                    // In an ungrouped report every group row is bold; in a grouped one only levels
                    // above 1 are. Example: Grouped with level 1 gives normal weight, level 2
                    // gives bold.
                    builder.AddAttribute(81, "class", (y % 2 == 0 ? "even" : "odd") + " " + (row.IsGroup && (!Report.Grouped || row.GroupLevel > 1) ? "font-weight-bold" : ""));
                    for (int i = 0; i < row.Cells.Count; i++)
                    {
                        var cell = row.Cells[i];
                        // The first cell of a group row shows the group name and a toggle icon
                        // instead of the cell's value. The padding class grows with depth, for
                        // example level 2 gives pr-4.
                        if (Report.Grouped && i == 0 && row.IsGroup)
                        {
                            builder.OpenElement(82, "td");
                            builder.AddAttribute(83, "class", tdClass(i) + " d-flex justify-content-end report-group pr-" + (row.GroupLevel * 2).ToString());
                            // The click flips only this row's Expanded flag. An EventCallback with
                            // this component as receiver re-renders afterwards, so rowVisible then
                            // shows or hides its children.
                            builder.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { row.Expanded = !row.Expanded; }));
                            builder.OpenElement(85, "span");
                            builder.AddAttribute(86, "class", "mr-1");
                            builder.AddContent(87, row.GroupName);
                            builder.CloseElement();
                            if (row.Expanded)
                            {
                                builder.AddMarkupContent(88, "<i class=\"material-icons\">remove_circle_outline</i>");
                            }
                            else
                            {
                                builder.AddMarkupContent(89, "<i class=\"material-icons\">add_circle_outline</i>");
                            }
                            builder.CloseElement();
                            // Skips the type switch so the cell's own value is not drawn a second
                            // time.
                            continue;
                        }
                        switch (cell.Column.Type)
                        {
                            case shared.ReportColumnType.CHECK_BOX:
                                builder.OpenElement(90, "td");
                                // The cell's own CssClass is appended after the column-level
                                // classes from tdClass.
                                builder.AddAttribute(91, "class", tdClass(i) + " " + cell.CssClass);
                                builder.OpenElement(92, "input");
                                builder.AddAttribute(93, "type", "checkbox");
                                // Each check box is disabled and shown only for display; it is
                                // ticked when the cell text reads true or 1.
                                builder.AddAttribute(94, "checked", isChecked(cell.Text));
                                builder.AddAttribute(95, "disabled");
                                builder.CloseElement();
                                builder.CloseElement();
                                break;
                            case shared.ReportColumnType.LINK:
                                builder.OpenElement(96, "td");
                                builder.AddAttribute(97, "class", tdClass(i) + " " + cell.CssClass);
                                // A LINK cell without a link target falls back to its plain text.
                                if (cell.Link == null)
                                {
                                    builder.AddContent(98, cell.Text);
                                }
                                else
                                {
                                    builder.AddContent(99, ObjectLinkExt.HLink(cell.Link, cell.Text));
                                }
                                builder.CloseElement();
                                break;
                            default:
                                builder.OpenElement(100, "td");
                                builder.AddAttribute(101, "class", tdClass(i) + " " + cell.CssClass);
                                builder.AddContent(102, cell.Text);
                                builder.CloseElement();
                                break;
                        }
                    }
                    builder.CloseElement();
                    y++;
                }
            }
            else
            {
                builder.OpenElement(103, "tr");
                builder.OpenElement(104, "td");
                builder.AddAttribute(105, "colspan", Report.Cols.Count);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Report must be loaded from storage before updateReport, because it is the request sent
        /// to GenerateReport.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            Report = storage.Report;
            await updateReport();
        }
        /// <summary>
        /// A row is visible when the report is ungrouped or the row has no parent (GroupID 0).
        /// Otherwise its parent must be expanded and itself visible, checked recursively. Example:
        /// a row in group B inside group A shows only when both B and A are expanded.
        /// </summary>
        protected bool rowVisible(shared.ReportRow row)
        {
            if (!Report.Grouped || row.GroupID == 0)
            {
                return true;
            }
            return row.Group.Expanded && rowVisible(row.Group);
        }
        /// <summary>
        /// Builds a cell's classes from the column's CssClass, adds right alignment for the first
        /// column of a grouped report, and adds "sum" for numeric columns. Example: an INT column
        /// with class "x" at index 2 gives "x sum".
        /// </summary>
        string tdClass(int i)
        {
            string Class = Report.Cols[i].CssClass;
            if(i == 0 && Report.Grouped)
            {
                Class += " text-right";
            }
            // STRING and CHECK_BOX add nothing, and any type not listed also falls through
            // unchanged.
            switch(Report.Cols[i].Type)
            {
                case shared.ReportColumnType.INT:
                case shared.ReportColumnType.FLOAT:
                    Class += " sum";
                    break;
                case shared.ReportColumnType.STRING:
                case shared.ReportColumnType.CHECK_BOX:
                    break;
            }
            return Class;
        }
        /// <summary>
        /// A check box cell is ticked for "true" (any case) or "1"; "false", "0" and empty are not.
        /// The invest report ticks its boxes by the same rule.
        /// </summary>
        internal static bool isChecked(string text) => text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
        /// <summary>
        /// Requests the report and stores the answer before checking its code. A nonzero code
        /// therefore still reaches the error card through answer, while the thrown exception only
        /// skips the column linking and the Report replacement.
        /// </summary>
        async Task updateReport()
        {
            try
            {

                answer = await repository.GenerateReport(Report);
                if (answer.Code != 0)
                {
                    throw new Exception(answer.Code + " " + answer.Description);
                }
                // Links each cell to its column by index, so cell i of every row must correspond
                // to Cols[i]; the render code reads cell.Column.Type for every cell it draws.
                foreach (var row in answer.Value.Rows)
                {
                    for (int i = 0; i < row.Cells.Count; i++)
                    {
                        row.Cells[i].Column = answer.Value.Cols[i];
                    }
                }
                Report = answer.Value;
                // Needed because the result arrives asynchronously after initialisation began.
                StateHasChanged();
            }
            catch (Exception ex)
            {
                // Failures are only written to the console and are not rethrown, so the page stays
                // on whatever view answer selects.
                Console.WriteLine("refreshReportList error " + ex.Message);
            }
        }
        /// <summary>
        /// Sets every group row at every level to the same state, so expanding all makes each
        /// nested row pass rowVisible, and collapsing all leaves only top-level rows.
        /// </summary>
        void setExpand(bool expanded)
        {
            foreach (var row in Report.Rows)
            {
                if (row.IsGroup)
                {
                    row.Expanded = expanded;
                }
            }
            StateHasChanged();
        }
    }
}
