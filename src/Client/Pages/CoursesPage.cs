/*
 * Renders the courses page as a paged table of currency-pair courses showing reserves, activity
 * and profit figures, with inline cells for editing the minimum, cross-minimum and target margins
 * and sending them to the repository. The render tree is built by hand in three methods: the page
 * frame, the column head, and one or two rows per CourseCalcManager. The table's data is kept in
 * LocalStorage.Courses through GetCourses and SetCourses. A PageRefresh calls refresh repeatedly,
 * which reloads the table and the selected course together and then re-renders. An iteration
 * counter and the focused field stop a reload from replacing the table while a cell is being
 * edited or after an edit has started, and the Direct field decides which of three margin fields
 * each edit, colour class and rounding reads and writes.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using shared;
using shared.PFST;
using System.Collections.Generic;
using templates;
using System;
using System.Threading.Tasks;
using manager.client.Shared;
using manager.client.Templates;

namespace manager.client.Pages
{
    /// <summary>
    /// Routable component with no Razor markup: every element comes from the RenderTreeBuilder
    /// calls below. The framework disposes it when it leaves the page, and that is when the
    /// refresher is stopped.
    /// </summary>
    [Route("/courses")]
    public class CoursesPage : ComponentBase, IDisposable, ICoursePage
    {

        /// <summary>
        /// Started in OnInitialized and disposed in Dispose; it is null until the component has
        /// been initialized.
        /// </summary>
        private PageRefresh refresher;
        private string CurrentValueAsString;
        /// <summary>
        /// Currency list for the two currency column headers; it stays null if the repository
        /// returns null or an empty list.
        /// </summary>
        private List<Currency> Currencies;
        #region inject
        /// <summary>
        /// storage holds the table store and converts reserves for display; repository serves every
        /// read and edit made on this page.
        /// </summary>
        [Inject] private LocalStorage storage { get; set; }
        [Inject] private IManagerRepository repository { get; set; }
        [Inject] private NavigationManager UriHelper { get; set; }
        #endregion

        /// <summary>
        /// The row whose detail line is open; rows are matched to it by Course.ID, so the selection
        /// survives a reload that brings new row objects.
        /// </summary>
        public CourseCalcManager Selected { get; set; }
        /// <summary>
        /// Both this and coursesTable are filled by reference captures during rendering and are
        /// null until the first render has completed.
        /// </summary>
        private CourseCreate courseCreate { get; set; }
        private TableTemplate<CourseCalcManager> coursesTable { get; set; }
        public Course Last { get; }
        public Course Advance { get; set; }
        public CurInfo FromCur { get; set; }
        public CurInfo ToCur { get; set; }
        /// <summary>
        /// Full course data for Selected, filled by loadBest; OnCourseClick sets it to null first,
        /// so the detail row does not show the previous course's link while the new one loads.
        /// </summary>
        public CourseCalc Calc { get; set; }
        public ViewActualOuterCourses ZeroCourse { get; set; }

        #region layout
        /// <summary>
        /// Builds PageTemplate with an Actions fragment (a create button and two links) and a
        /// Content fragment that holds the courses table and the CourseCreate component. Sequence
        /// numbers run from 0 to 279 across this method, BuildCoursesHead and BuildCourseLine, and
        /// each call site has its own fixed number. A new element needs a number not used elsewhere
        /// in these methods so the renderer's diff can match frames between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTemplate>(0);
            builder.AddComponentParameter(1, "TitleText", "Настройка курсов");
            builder.AddAttribute(2, "Actions", new RenderFragment(actions =>
            {
                actions.OpenElement(3, "button");
                actions.AddAttribute(4, "class", "btn btn-primary");
                // openCreate uses courseCreate, which is captured further down; the button can
                // only be clicked after a render, by which time the reference is set.
                actions.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, openCreate));
                actions.AddMarkupContent(6, "Новый");
                actions.CloseElement();
                actions.AddMarkupContent(7, "\n");
                actions.AddMarkupContent(8, "<a class=\"btn btn-outline-info\" href=\"/bestreserves\">Резервы</a>\n");
                actions.AddMarkupContent(9, "<a class=\"btn btn-outline-info\" href=\"/courserings\">Кольца</a>");
            }));
            builder.AddAttribute(10, "Content", new RenderFragment(content =>
            {
                content.OpenComponent<TableTemplate<CourseCalcManager>>(11);
                content.AddComponentParameter(12, "Id", "CourseListTable");
                // The table reads and writes its data through storage, not through a field of this
                // page. It calls refresh when its own settings change, and loadCourses sends those
                // Settings to the server.
                content.AddComponentParameter(13, "GetStore", new Func<PFSTTable<CourseCalcManager>>(GetCourses));
                content.AddComponentParameter(14, "SetStore", new Action<PFSTTable<CourseCalcManager>>(SetCourses));
                content.AddComponentParameter(15, "SettingsChanged", new Func<Task>(refresh));
                content.AddComponentParameter(16, "Paged", true);
                content.AddComponentParameter(17, "PageSizes", "15,30,100");
                content.AddComponentParameter(18, "PageFrameSize", 18);
                content.AddAttribute(19, "SimpleHead", new RenderFragment(BuildCoursesHead));
                // Fills the EmptyLine slot with a Loading component inside a single wide cell.
                content.AddAttribute(84, "EmptyLine", new RenderFragment(empty =>
                {
                    empty.OpenElement(85, "td");
                    empty.AddAttribute(86, "colspan", "15");
                    empty.OpenComponent<Loading>(87);
                    empty.CloseComponent();
                    empty.CloseElement();
                }));
                // Each row is a RenderFragment<CourseCalcManager>: the table supplies the item and
                // BuildCourseLine writes one or two tr elements for it.
                content.AddAttribute(88, "Line", new RenderFragment<CourseCalcManager>(course => line => BuildCourseLine(line, course)));
                // loadCourses, focusIn and focusOut dereference coursesTable without a null check,
                // so they depend on this capture having run.
                content.AddComponentReferenceCapture(276, value => coursesTable = (TableTemplate<CourseCalcManager>)value);
                content.CloseComponent();
                content.AddMarkupContent(277, "\n");
                content.OpenComponent<CourseCreate>(278);
                content.AddComponentReferenceCapture(279, value => courseCreate = (CourseCreate)value);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Declares 13 header entries in the same order as the td cells in BuildCourseLine, so a
        /// column added here needs a matching cell at the same position in the row. Each Name holds
        /// a dotted path into CourseCalcManager, such as Course.ID.
        /// </summary>
        private void BuildCoursesHead(RenderTreeBuilder head)
        {
            head.OpenComponent<ColumnTemplate>(20);
            head.AddComponentParameter(21, "Name", "Course.ID");
            head.AddComponentParameter(22, "Header", "ID");
            head.AddComponentParameter(23, "Ordering", true);
            head.CloseComponent();
            head.AddMarkupContent(24, "\n");
            head.OpenComponent<ColumnCurrencies>(25);
            head.AddComponentParameter(26, "Name", "Course.FromID");
            head.AddComponentParameter(27, "Header", "Валюта прием");
            head.AddComponentParameter(28, "Currencies", Currencies);
            head.AddComponentParameter(29, "Class", "pr-4");
            // The receive column is captured here and passed to the send column as ToggleColumn.
            // Reference captures are assigned after a render, so the first render passes null and
            // later renders, such as those from refresh, pass the captured column.
            head.AddComponentReferenceCapture(30, value => curFromCol = (ColumnCurrencies)value);
            head.CloseComponent();
            head.AddMarkupContent(31, "\n");
            head.OpenComponent<ColumnCurrencies>(32);
            head.AddComponentParameter(33, "Name", "Course.ToID");
            head.AddComponentParameter(34, "Header", "Валюта отправка");
            head.AddComponentParameter(35, "ToggleColumn", curFromCol);
            head.AddComponentParameter(36, "Currencies", Currencies);
            head.AddComponentParameter(37, "Toggler", true);
            head.AddComponentParameter(38, "Class", "pl-4");
            head.CloseComponent();
            head.AddMarkupContent(39, "\n");
            head.OpenComponent<ColumnTemplate>(40);
            head.AddComponentParameter(41, "Name", "Course.ActiveAdmin");
            head.AddComponentParameter(42, "Header", "Актив");
            head.AddComponentParameter(43, "Filtering", true);
            head.AddComponentParameter(44, "FilterType", FilterTypes.Text);
            head.CloseComponent();
            head.AddMarkupContent(45, "\n");
            // A plain header cell with no ordering or filtering, for the automatic or manual mark.
            head.AddMarkupContent(46, "<th title=\"Автоматический / Ручной\">А<br>Р</th>\n");
            head.OpenComponent<ColumnTemplate>(47);
            head.AddComponentParameter(48, "Name", "Position");
            head.AddComponentParameter(49, "Header", "##");
            head.AddComponentParameter(50, "Ordering", true);
            head.CloseComponent();
            head.AddMarkupContent(51, "\n");
            head.OpenComponent<ColumnTemplate>(52);
            head.AddComponentParameter(53, "Name", "CalcProfit");
            head.AddComponentParameter(54, "Header", "% Р");
            head.AddComponentParameter(55, "Ordering", true);
            head.CloseComponent();
            head.AddMarkupContent(56, "\n");
            head.OpenComponent<ColumnTemplate>(57);
            head.AddComponentParameter(58, "Name", "NewProfit");
            head.AddComponentParameter(59, "Header", "% Ф");
            head.AddComponentParameter(60, "Ordering", true);
            head.CloseComponent();
            head.AddMarkupContent(61, "\n");
            head.OpenComponent<ColumnTemplate>(62);
            head.AddComponentParameter(63, "Name", "LiderProfit");
            head.AddComponentParameter(64, "Header", "% 1");
            head.AddComponentParameter(65, "Ordering", true);
            head.CloseComponent();
            head.AddMarkupContent(66, "\n");
            // The min-profit header is a separate component. Choosing a direction in it calls
            // directSelected, which switches every row's min and cross-min cells, and RoundMin, to
            // that direction's margin field.
            head.OpenComponent<ColumnMinProfit>(67);
            head.AddComponentParameter(68, "DirectSelected", new Func<CourseDirects, Task>(directSelected));
            head.CloseComponent();
            head.AddMarkupContent(69, "\n");
            head.OpenComponent<ColumnTemplate>(70);
            head.AddComponentParameter(71, "Name", "CrossProfit");
            head.AddComponentParameter(72, "Header", "cross %");
            head.AddComponentParameter(73, "Ordering", true);
            head.CloseComponent();
            head.AddMarkupContent(74, "\n");
            head.OpenComponent<ColumnTemplate>(75);
            head.AddComponentParameter(76, "Name", "Course.CrossMinProfit");
            head.AddComponentParameter(77, "Header", "cross min%");
            head.AddComponentParameter(78, "Ordering", true);
            head.CloseComponent();
            head.AddMarkupContent(79, "\n");
            head.OpenComponent<ColumnTemplate>(80);
            head.AddComponentParameter(81, "Name", "Course.TargetProfit");
            head.AddComponentParameter(82, "Header", "want %");
            head.AddComponentParameter(83, "Ordering", true);
            head.CloseComponent();
        }

        /// <summary>
        /// Writes one tr per course and, when the course is the selected one, a second tr with the
        /// amounts, an open button, the BestChange link and CourseInfo. A click on the main row
        /// toggles selection through OnCourseClick. Every editable cell stops the click in the
        /// browser, so typing or ticking does not toggle the row as well.
        /// </summary>
        private void BuildCourseLine(RenderTreeBuilder line, CourseCalcManager course)
        {
            // With no selection the right side is null, so no row is marked as selected.
            bool selected = course.Course.ID == Selected?.Course?.ID;
            line.OpenElement(89, "tr");
            line.AddAttribute(90, "role", "row");
            line.AddAttribute(91, "class", (selected ? " selected" : "") + " report-line");
            line.AddAttribute(92, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCourseClick(course)));
            line.OpenElement(93, "td");
            line.AddContent(94, course.Course.ID);
            line.CloseElement();
            line.AddMarkupContent(95, "\n");

            line.OpenElement(96, "td");
            // The colour class is reserve-level followed by Source.ReserveStateReceive; with no
            // Source it is just reserve-level.
            line.AddAttribute(97, "class", "reserve-level" + course.Source?.ReserveStateReceive);
            line.OpenElement(98, "span");
            line.AddAttribute(99, "class", "d-flex justify-content-between");
            line.OpenElement(100, "span");
            line.AddAttribute(101, "class");
            // When Source is null the null-conditional comparison is false and no icon is drawn.
            // backward and directed each get their own icon, and any other value gets none.
            if (course.Source?.Info.Currency.BalanceDirect == BalanceDirect.backward)
                line.AddMarkupContent(102, "<i class=\"material-icons balance-icon\">money_off</i>");
            else if (course.Source?.Info.Currency.BalanceDirect == BalanceDirect.directed)
                line.AddMarkupContent(103, "<i class=\"material-icons balance-icon\">add_shopping_cart</i>");
            line.OpenElement(104, "span");
            line.AddAttribute(105, "class", "pl-4");
            line.AddContent(106, course.Source?.Info.Currency.PaySystem.AdminName);
            line.AddContent(107, " ");
            line.AddContent(108, course.Source?.Info.Currency.SmallName);
            line.CloseElement();
            // The reserve is shown twice: converted by storage.DisplayAsBase and rounded to whole
            // units, and as a whole percent of the currency's OverBalance. The divisor falls back
            // to 1 when OverBalance is null, zero or negative. For example, a reserve of 2500 with
            // OverBalance 10000 gives 25, and 2599 gives 25.99, which the int cast cuts to 25.
            var reserveReceive = storage.DisplayAsBase(course.Source?.Info.ReserveReceive ?? 0, course.Source?.Info);
            int reservenowPercent = (int)(((course.Source?.Info.ReserveReceive ?? 0) * 100) / (course.Source?.Info.Currency?.OverBalance > 0 ? course.Source.Info.Currency.OverBalance : 1));
            line.CloseElement();
            line.AddMarkupContent(109, "\n");
            line.OpenElement(110, "span");
            line.AddAttribute(111, "class");
            line.OpenElement(112, "small");
            line.AddAttribute(113, "class", "text-muted");
            line.AddContent(114, Math.Round(reserveReceive.Sum));
            line.AddContent(115, " ");
            line.AddContent(116, reserveReceive.Currency.SmallName);
            line.CloseElement();
            line.AddMarkupContent(117, "\n");
            line.OpenElement(118, "div");
            line.AddAttribute(119, "style", "width:3em;display:inline-block;text-align:right;");
            line.AddAttribute(120, "class", "text-muted small");
            line.AddContent(121, reservenowPercent);
            line.AddContent(122, " %");
            line.CloseElement();
            line.CloseElement();
            line.CloseElement();
            line.CloseElement();
            line.AddMarkupContent(123, "\n");

            line.OpenElement(124, "td");
            line.AddAttribute(125, "class", "reserve-level" + course.Dest?.ReserveStateSend);
            line.OpenElement(126, "span");
            line.AddAttribute(127, "class", "d-flex justify-content-between");
            line.OpenElement(128, "span");
            line.AddAttribute(129, "class");
            // The send cell mirrors the receive cell, using Dest with its ReserveSend and
            // ReserveStateSend.
            if (course.Dest?.Info.Currency.BalanceDirect == BalanceDirect.backward)
                line.AddMarkupContent(130, "<i class=\"material-icons balance-icon\">money_off</i>");
            else if (course.Dest?.Info.Currency.BalanceDirect == BalanceDirect.directed)
                line.AddMarkupContent(131, "<i class=\"material-icons balance-icon\">add_shopping_cart</i>");
            line.OpenElement(132, "span");
            line.AddAttribute(133, "class", "pl-4");
            line.AddContent(134, course.Dest?.Info.Currency.PaySystem.AdminName);
            line.AddContent(135, " ");
            line.AddContent(136, course.Dest?.Info.Currency.SmallName);
            line.CloseElement();
            line.CloseElement();
            var reserveSend = storage.DisplayAsBase(course.Dest?.Info.ReserveSend ?? 0, course.Dest?.Info);
            // Same percent formula and fallback divisor as for the receive side.
            int reservenowSendPercent = (int)(((course.Dest?.Info.ReserveSend ?? 0) * 100) / (course.Dest?.Info.Currency?.OverBalance > 0 ? course.Dest.Info.Currency.OverBalance : 1));
            line.OpenElement(137, "span");
            line.AddAttribute(138, "class");
            line.OpenElement(139, "small");
            line.AddAttribute(140, "class", "text-muted");
            line.AddContent(141, Math.Round(reserveSend.Sum));
            line.AddContent(142, " ");
            line.AddContent(143, reserveSend.Currency.SmallName);
            line.CloseElement();
            line.AddMarkupContent(144, "\n");
            line.OpenElement(145, "div");
            line.AddAttribute(146, "style", "width:3em;display:inline-block;text-align:right;");
            line.AddAttribute(147, "class", "text-muted small");
            line.AddContent(148, reservenowSendPercent);
            line.AddContent(149, " %");
            line.CloseElement();
            line.CloseElement();
            line.CloseElement();
            line.CloseElement();
            line.AddMarkupContent(150, "\n");

            line.OpenElement(151, "td");
            line.OpenElement(152, "input");
            line.AddAttribute(153, "title", "Состояние");
            line.AddAttribute(154, "type", "checkbox");
            // Read-only effective state: it is ticked only when both Active and ActiveAdmin are
            // true, so a course with ActiveAdmin set but Active false shows unticked here.
            line.AddAttribute(155, "checked", course.Course.Active && course.Course.ActiveAdmin);
            line.AddAttribute(156, "disabled");
            line.CloseElement();
            line.AddMarkupContent(157, "\n");
            line.OpenElement(158, "span");
            // The wrapping span stops the click, so toggling the admin checkbox does not toggle
            // row selection.
            line.AddAttribute(159, "onclick", "event.stopPropagation();");
            line.OpenElement(160, "input");
            line.AddAttribute(161, "title", "Настройка");
            line.AddAttribute(162, "type", "checkbox");
            line.AddAttribute(163, "checked", course.Course.ActiveAdmin);
            // The cast to bool relies on a checkbox change carrying a boolean. ActiveChanged
            // changes the local flag only after the server reports success.
            line.AddAttribute(164, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, async (e) => await ActiveChanged(course, (bool)e.Value)));
            line.CloseElement();
            line.CloseElement();
            // Two independent flag icons: a raised minimum caused by short reserves, and ignored
            // competitors.
            if (course.ShiftedMaxFactor)
                line.AddMarkupContent(165, "<span title=\"У курса повышена мин.прибыльность из за нехватки резервов\" class=\"ml-1 my-auto oi oi-sort-descending\" aria-hidden=\"true\"></span>");
            if (course.BlackedPresent)
                line.AddMarkupContent(166, "<span title=\"Есть игнорируемые конкуренты\" class=\"ml-1 my-auto oi oi-trash\" aria-hidden=\"true\"></span>");
            line.CloseElement();
            line.AddMarkupContent(167, "\n");
            line.OpenElement(168, "td");
            // А and Р match the header's automatic / manual title.
            line.AddContent(169, course.Course.ManualManaging ? "Р" : "А");
            line.CloseElement();
            line.AddMarkupContent(170, "\n");
            line.OpenElement(171, "td");
            line.AddContent(172, course.Position);
            line.CloseElement();

            // Both profits stay 0 when either side's Info is missing and are then shown as 0.00.
            // The calculated value uses NewFactor alone, while the factual one also passes
            // Dest.Info.HistoryPrice, or 0 when that is null.
            var percept = 0m;
            var factPercept = 0m;
            if (course.Dest?.Info != null)
            {
                if (course.Source?.Info != null)
                {
                    percept = Course.ProfitByFactor(course.Source.Info, course.Dest.Info, course.NewFactor);
                    factPercept = Course.ProfitByFactor(course.Source.Info, course.Dest.Info, course.NewFactor, course.Dest.Info.HistoryPrice ?? 0);
                }
            }
            line.OpenElement(173, "td");
            line.AddAttribute(174, "title", "Расчетная прибыльность");
            line.AddAttribute(175, "class", "course-list-percept " + (percept < 0 ? "text-danger" : ""));
            // The value is a fraction shown as a percent with two decimals; for example, 0.01234
            // is displayed as 1.23.
            line.AddContent(176, (percept * 100).ToString("F2"));
            line.CloseElement();
            line.AddMarkupContent(177, "\n");
            line.OpenElement(178, "td");
            line.AddAttribute(179, "title", "Фактическая прибыльность");
            line.AddAttribute(180, "class", "course-list-percept " + (factPercept < 0 ? "text-danger" : ""));
            line.AddContent(181, (factPercept * 100).ToString("F2"));
            line.CloseElement();
            line.AddMarkupContent(182, "\n");
            line.OpenElement(183, "td");
            line.AddAttribute(184, "class", "course-list-percept");
            // The leader's profit is left blank on the row that holds first position itself and
            // when the leader's profit is zero.
            if (course.Position != 1 && course.LiderProfit != 0m)
            {
                line.OpenElement(185, "span");
                line.AddAttribute(186, "title", "Прибыльность лидера");
                line.AddAttribute(187, "class", "text-other");
                line.AddContent(188, (course.LiderProfit * 100).ToString("F2"));
                line.CloseElement();
            }
            line.CloseElement();
            line.AddMarkupContent(189, "\n");

            line.OpenElement(190, "td");
            line.AddAttribute(191, "title", "Минимальный % прибыльности");
            line.AddAttribute(192, "class", "course-list-edit list-min-edit");
            line.AddAttribute(193, "onclick", "event.stopPropagation();");
            line.OpenElement(194, "div");
            line.AddAttribute(195, "class", "input-group no-gutters");
            line.OpenElement(196, "input");
            line.AddAttribute(197, "type", "text");
            line.AddAttribute(198, "onclick", "event.stopPropagation();");
            // The border and the red text depend on the direction in force and on the sign of that
            // direction's margin.
            line.AddAttribute(199, "class", "form-control " + courseDirectClassMin(course));
            line.AddAttribute(200, "maxlength", "6");
            // Both the shown value and the binder's current value come from GetMinProfit for the
            // page-wide Direct.
            line.AddAttribute(201, "value", course.GetMinProfit(Direct));
            // Focus pauses table reloads and highlights the row through SelectedID; leaving the
            // cell lets reloads apply again.
            line.AddAttribute(202, "onfocusin", EventCallback.Factory.Create<FocusEventArgs>(this, () => focusIn(course)));
            line.AddAttribute(203, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, () => focusOut(course)));
            // The row object is updated first through SetMinProfit; MinChanged then sends the text
            // to the server.
            line.AddAttribute(204, "onchange", EventCallback.Factory.CreateBinder<string>(this, val => { course.SetMinProfit(val, Direct); MinChanged(course, val); }, course.GetMinProfit(Direct)));
            line.CloseElement();
            line.AddMarkupContent(205, "\n");
            line.OpenElement(206, "div");
            line.AddAttribute(207, "class", "input-group-append");
            line.AddAttribute(208, "onclick", "event.stopPropagation();");
            // This handler sets the minimum just under the leader's profit. It listens on
            // onmouseup while the inline handler stops the click from reaching the row.
            line.AddAttribute(209, "onmouseup", EventCallback.Factory.Create<MouseEventArgs>(this, () => RoundMin(course)));
            line.AddMarkupContent(210, "<span class=\"input-group-text justify-content-end\"></span>");
            line.CloseElement();
            line.CloseElement();
            line.CloseElement();
            line.AddMarkupContent(211, "\n");

            line.OpenElement(212, "td");
            line.AddAttribute(213, "title", "Средняя прибыльность кросс-курсов");
            line.AddAttribute(214, "class", "course-list-percept " + (course.CrossProfit < 0 ? "text-danger" : ""));
            // A null CrossProfit is shown as 0.00 but is never red, because a null compared with <
            // 0 is false.
            line.AddContent(215, ((course.CrossProfit ?? 0) * 100).ToString("F2"));
            line.CloseElement();
            line.AddMarkupContent(216, "\n");

            line.OpenElement(217, "td");
            line.AddAttribute(218, "title", "Минимальный % прибыльности по кроссам");
            line.AddAttribute(219, "class", "course-list-edit list-cross-edit");
            line.AddAttribute(220, "onclick", "event.stopPropagation();");
            line.OpenElement(221, "div");
            line.AddAttribute(222, "class", "input-group no-gutters");
            line.OpenElement(223, "input");
            line.AddAttribute(224, "type", "text");
            line.AddAttribute(225, "onclick", "event.stopPropagation();");
            // Same direction-dependent classes as the min cell, taken from the cross-min fields.
            line.AddAttribute(226, "class", "form-control " + courseDirectClassCross(course));
            line.AddAttribute(227, "maxlength", "6");
            line.AddAttribute(228, "value", course.GetCrossMinProfit(Direct));
            line.AddAttribute(229, "onfocusin", EventCallback.Factory.Create<FocusEventArgs>(this, () => focusIn(course)));
            line.AddAttribute(230, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, () => focusOut(course)));
            // Same order as the min cell: SetCrossMinProfit on the row first, then CrossChanged
            // sends the text to the server.
            line.AddAttribute(231, "onchange", EventCallback.Factory.CreateBinder<string>(this, val => { course.SetCrossMinProfit(val, Direct); CrossChanged(course, val); }, course.GetCrossMinProfit(Direct)));
            line.CloseElement();
            line.CloseElement();
            line.CloseElement();
            line.AddMarkupContent(232, "\n");

            line.OpenElement(233, "td");
            line.AddAttribute(234, "title", "Целевой % прибыльности");
            line.AddAttribute(235, "class", "course-list-edit list-target-edit");
            line.AddAttribute(236, "onclick", "event.stopPropagation();");
            line.OpenElement(237, "div");
            line.AddAttribute(238, "class", "input-group no-gutters");
            line.OpenElement(239, "input");
            line.AddAttribute(240, "type", "text");
            line.AddAttribute(241, "onclick", "event.stopPropagation();");
            // The target has no direction, so the only class is red text when TargetProfit is
            // negative.
            line.AddAttribute(242, "class", "form-control " + (course.Course.TargetProfit < 0 ? "text-danger" : ""));
            line.AddAttribute(243, "maxlength", "6");
            line.AddAttribute(244, "value", course.TargetProfitEdit);
            line.AddAttribute(245, "onfocusin", EventCallback.Factory.Create<FocusEventArgs>(this, () => focusIn(course)));
            line.AddAttribute(246, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, () => focusOut(course)));
            // TargetProfitEdit keeps the raw text, while TargetChanged writes the server's value
            // into Course.TargetProfit.
            line.AddAttribute(247, "onchange", EventCallback.Factory.CreateBinder<string>(this, val => { course.TargetProfitEdit = val; TargetChanged(course, val); }, course.TargetProfitEdit));
            line.CloseElement();
            line.CloseElement();
            line.CloseElement();
            line.CloseElement();

            // The detail row is a second tr placed directly after the course row, not nested
            // inside it.
            if (selected)
            {
                line.OpenElement(248, "tr");
                line.OpenElement(249, "td");
                line.AddAttribute(250, "class", "sum");
                line.AddMarkupContent(251, "\nПолучаем:<br>\n");
                // Amounts come from course.Actual in each side's currency; with no Source or Dest,
                // Money receives a null currency.
                line.AddContent(252, MoneyHtml.Html(new Money(course.Actual.SumFrom, course.Source?.Info.Currency), MoneyFormatVariants.Calculation, true));
                line.AddMarkupContent(253, "<br>\nОтдаём:<br>\n");
                line.AddContent(254, MoneyHtml.Html(new Money(course.Actual.SumTo, course.Dest?.Info.Currency), MoneyFormatVariants.Calculation, true));
                line.AddMarkupContent(255, "<br>\n");
                line.OpenComponent<DxButton>(256);
                line.AddComponentParameter(257, "CssClass", "mt-2 mb-2");
                // Navigates through the repository to course/ followed by the course's StringID.
                line.AddComponentParameter(258, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => repository.Go("course/" + course.StringID)));
                line.AddComponentParameter(259, "Text", "Открыть");
                line.CloseComponent();
                line.AddMarkupContent(260, "<br>");
                // BestLink comes from Calc, so it appears only once loadBest has finished for this
                // selection.
                if (!String.IsNullOrEmpty(Calc?.BestLink))
                {
                    line.OpenElement(261, "a");
                    line.AddAttribute(262, "class", "mt-2");
                    line.AddAttribute(263, "target", "_blank");
                    line.AddAttribute(264, "href", Calc.BestLink);
                    line.AddContent(265, "BestChange");
                    line.CloseElement();
                }
                line.CloseElement();
                line.AddMarkupContent(266, "\n");
                line.OpenElement(267, "td");
                line.AddAttribute(268, "colspan", "14");
                line.AddAttribute(269, "class", "p-3");
                // CourseInfo receives this page as a cascading value, so it can reach Selected,
                // Calc and the page's other public properties without parameters.
                line.OpenComponent<CascadingValue<CoursesPage>>(270);
                line.AddComponentParameter(271, "Value", this);
                line.AddComponentParameter(272, "ChildContent", new RenderFragment(info =>
                {
                    info.OpenElement(273, "div");
                    info.AddAttribute(274, "class", "w-75");
                    info.OpenComponent<CourseInfo>(275);
                    info.CloseComponent();
                    info.CloseElement();
                }));
                line.CloseComponent();
                line.CloseElement();
                line.CloseElement();
            }
        }
        #endregion

        #region code
        /// <summary>
        /// Page-wide direction. While it is undefined, each row uses its own Direct; otherwise
        /// every row uses this value. backward selects the DirReverse fields, directed the DirMatch
        /// fields, and any other value the plain fields.
        /// </summary>
        private CourseDirects Direct = CourseDirects.undefined;
        #region Refresh

        /// <summary>
        /// Releases the PageRefresh started in OnInitialized, the only disposable field the page
        /// holds.
        /// </summary>
        public void Dispose()
        {
            refresher?.Dispose();
        }
        protected override void OnInitialized()
        {
            // Refreshing starts before the first render, so early runs may find coursesTable still
            // null; reading its Settings then throws and the catch in loadCourses only logs.
            // focused is cleared so reloads can apply from the start.
            refresher = PageRefresh.Run(refresh, 3000);
            focused = null;
        }
        protected override async Task OnInitializedAsync()
        {
            // Currencies is assigned only for a non-empty result; otherwise the currency headers
            // keep receiving null.
            var res = await repository.GetCurrencies();
            if (!(res?.Count > 0))
                return;
            Currencies = res;
        }
        /// <summary>
        /// Incremented by each load and each edit. A load remembers its own value and applies its
        /// result only if nothing incremented the counter meanwhile. For example, a load starts at
        /// 5, an edit raises the counter to 6, and the load returns with 5 &lt; 6, so its result is
        /// dropped and the next refresh tries again.
        /// </summary>
        int iteration = 0;
        private async Task loadCourses()
        {
            try
            {
                iteration++;
                int iter = iteration;
                var courseRes = await repository.GetCourses(coursesTable.Settings);
                // The result is applied only if the server returned Code 0, no edit cell has
                // focus, and no newer load or edit has started.
                if (courseRes.Code == 0 && focused == null && iter >= iteration)
                    coursesTable.Table = courseRes.Value;
            }
            catch (Exception e)
            {
                Console.WriteLine("Courses refresh error " + e.Message);
            }
        }
        private async Task refresh()
        {
            // The table and the selected course load in parallel. InvokeAsync runs the re-render
            // on the component's dispatcher whether the PageRefresh or the table's SettingsChanged
            // started it.
            await Task.WhenAll(loadBest(), loadCourses());
            await InvokeAsync(StateHasChanged);
        }
        #endregion
      
        private void openCreate()
        {
            courseCreate.Open();
        }
        private async Task OnCourseClick(CourseCalcManager course)
        {
            // Calc is cleared on every click, so a stale link is never shown for a newly opened
            // row.
            Calc = null;
            if (course != null)
            {
                // A click on the row that is already open closes it; a click on any other row
                // opens it instead.
                if (Selected?.Course?.ID == course.Course.ID)
                    Selected = null;
                else
                    Selected = course;
                // The full course is fetched before the re-render, so the detail row normally
                // shows with its data already present.
                if (Selected != null)
                    await loadBest();
                await InvokeAsync(StateHasChanged);
            }
        }
        #region Courses
        /// <summary>
        /// The getter and setter are handed to the table, so the rows live in LocalStorage.Courses
        /// rather than in a field of this component.
        /// </summary>
        public void SetCourses(PFSTTable<CourseCalcManager> courses)
        {
            storage.Courses = courses;
        }
        public PFSTTable<CourseCalcManager> GetCourses()
        {
            return storage.Courses;
        }
        /// <summary>
        /// XString.ToDecimal parses the text, and a null result ends the method with no server
        /// call. The direction is the page-wide Direct or, when that is undefined, the row's own. A
        /// non-zero Code becomes an exception carrying the server's Description, which is caught
        /// and only logged, leaving the field as SetMinProfit or RoundMin set it.
        /// </summary>
        private async Task MinChanged(CourseCalcManager calc, string val)
        {
            try
            {
                // Incremented before parsing, so even unparseable input causes a reload already in
                // flight to be dropped.
                iteration++;
                var fVal = XString.ToDecimal(val);
                if (fVal == null)
                    return;
                var direct = Direct == CourseDirects.undefined ? calc.Direct : Direct;
                Result<decimal> res = await repository.CourseMinProfitChange(calc.Course.ID, (decimal)fVal, direct);
                // The server's returned value is stored, not the typed one, so the row holds what
                // the server accepted, in the margin of the direction it was sent for.
                if (res.Code == 0)
                    switch (direct)
                    {
                        case CourseDirects.backward:
                            calc.Course.MinProfitDirReverse = res.Value;
                            break;
                        case CourseDirects.directed:
                            calc.Course.MinProfitDirMatch = res.Value;
                            break;
                        default:
                            calc.Course.MinProfit = res.Value;
                            break;
                    }
                else
                    throw new Exception(res.Description);
            }
            catch (Exception e)
            {
                Console.WriteLine("Course change min profit error " + e.Message);
            }
        }
        /// <summary>
        /// Same flow as MinChanged, applied to the three CrossMinProfit fields and
        /// CourseCrossProfitChange.
        /// </summary>
        private async Task CrossChanged(CourseCalcManager calc, string val)
        {
            try
            {
                iteration++;
                var fVal = XString.ToDecimal(val);
                if (fVal == null)
                    return;
                var direct = Direct == CourseDirects.undefined ? calc.Direct : Direct;
                Result<decimal> res = await repository.CourseCrossProfitChange(calc.Course.ID, (decimal)fVal, direct);
                if (res.Code == 0)
                    switch (direct)
                    {
                        case CourseDirects.backward:
                            calc.Course.CrossMinProfitDirReverse = res.Value;
                            break;
                        case CourseDirects.directed:
                            calc.Course.CrossMinProfitDirMatch = res.Value;
                            break;
                        default:
                            calc.Course.CrossMinProfit = res.Value;
                            break;
                    }
                else
                    throw new Exception(res.Description);
            }
            catch (Exception e)
            {
                Console.WriteLine("Course change cross min profit error " + e.Message);
            }
        }
        /// <summary>
        /// Same flow as MinChanged but with no direction: a single TargetProfit field and
        /// CourseTargetProfitChange.
        /// </summary>
        private async Task TargetChanged(CourseCalcManager calc, string val)
        {
            try
            {
                iteration++;
                var fVal = XString.ToDecimal(val);
                if (fVal == null)
                    return;
                Result<decimal> res = await repository.CourseTargetProfitChange(calc.Course.ID, (decimal)fVal);
                if (res.Code == 0)
                    calc.Course.TargetProfit = res.Value;
                else
                    throw new Exception(res.Description);
            }
            catch (Exception e)
            {
                Console.WriteLine("Course change target profit error " + e.Message);
            }
        }

        /// <summary>
        /// Sets the minimum margin a little below the leader's profit, then sends it to the server
        /// through MinChanged.
        /// </summary>
        private async Task RoundMin(CourseCalcManager calc)
        {
            // With no leader profit there is nothing to round, which matches the leader cell being
            // left blank in that case.
            if (calc.LiderProfit == 0) return;
            // LiderProfit is cut to 4 decimals, lowered by 0.0003 and floored to 3 decimals. For
            // example, 0.05017 becomes 0.0501, then 0.0498, then floor(49.8) = 49, giving 0.049.
            // For -0.01 the steps give -0.0103, then floor(-10.3) = -11, giving -0.011, because
            // Floor moves toward negative infinity.
            var fVal = Math.Floor((Math.Truncate(calc.LiderProfit * 10000) / 10000 - 0.0003m) * 1000) / 1000;
            var direct = Direct == CourseDirects.undefined ? calc.Direct : Direct;
            // The field is set locally first so the cell shows the rounded value at once; the
            // server's answer from MinChanged then overwrites it.
            switch (direct)
            {
                case CourseDirects.backward:
                    calc.Course.MinProfitDirReverse = fVal;
                    break;
                case CourseDirects.directed:
                    calc.Course.MinProfitDirMatch = fVal;
                    break;
                default:
                    calc.Course.MinProfit = fVal;
                    break;
            }

            // The value is passed as fVal times 100, so 0.049 is sent as 4.9.
            await MinChanged(calc, (fVal * 100).ToString());
        }
        #endregion

        /// <summary>
        /// Returns the extra classes for the cross-min input: a red border for backward, a green
        /// border for directed and none otherwise, plus text-danger when that direction's cross
        /// margin is negative. For example, directed with CrossMinProfitDirMatch -0.01 gives
        /// border-success text-danger.
        /// </summary>
        private string courseDirectClassCross(CourseCalcManager course)
        {
            string result = "";
            var direct = Direct == CourseDirects.undefined ? course.Direct : Direct;
            switch (direct)
            {
                case CourseDirects.backward:
                    result = "border-danger";
                    if (course.Course.CrossMinProfitDirReverse < 0)
                        result += " text-danger";
                    break;
                case CourseDirects.directed:
                    result = "border-success";
                    if (course.Course.CrossMinProfitDirMatch < 0)
                        result += " text-danger";
                    break;
                default:
                    result = "";
                    if (course.Course.CrossMinProfit < 0)
                        result += " text-danger";
                    break;
            }
            return result;
        }

        /// <summary>
        /// Same rule as courseDirectClassCross, read from the MinProfit fields.
        /// </summary>
        private string courseDirectClassMin(CourseCalcManager course)
        {
            string result = "";
            var direct = Direct == CourseDirects.undefined ? course.Direct : Direct;
            switch (direct)
            {
                case CourseDirects.backward:
                    result = "border-danger";
                    if (course.Course.MinProfitDirReverse < 0)
                        result += " text-danger";
                    break;
                case CourseDirects.directed:
                    result = "border-success";
                    if (course.Course.MinProfitDirMatch < 0)
                        result += " text-danger";
                    break;
                default:
                    result = "";
                    if (course.Course.MinProfit < 0)
                        result += " text-danger";
                    break;
            }
            return result;
        }

        /// <summary>
        /// The row whose edit cell has focus; while it is non-null, loadCourses does not replace
        /// the table.
        /// </summary>
        CourseCalcManager focused;
        /// <summary>
        /// Captured from the receive currency column in BuildCoursesHead and passed to the send
        /// column.
        /// </summary>
        ColumnCurrencies curFromCol;

        /// <summary>
        /// Any of a row's three edit cells calls this. When focus moves between cells, focusout
        /// fires before focusin, so focused ends up set to the new row.
        /// </summary>
        private async Task focusIn(CourseCalcManager calc)
        {
            focused = calc;
            coursesTable.SelectedID = calc.StringID;
        }
        /// <summary>
        /// Clears both the reload pause and the table highlight, whichever cell lost focus.
        /// </summary>
        private async Task focusOut(CourseCalcManager calc)
        {
            focused = null;
            coursesTable.SelectedID = null;
        }

        /// <summary>
        /// Re-renders immediately, so every row's margin cells switch to the new direction without
        /// waiting for a refresh.
        /// </summary>
        private async Task directSelected(CourseDirects direct)
        {
            Direct = direct;
            StateHasChanged();
        }

        private async Task ActiveChanged(CourseCalcManager calc, bool val)
        {
            try
            {
                iteration++;
                var res = await repository.CourseActiveChange(calc.Course.ID, val);
                // The local ActiveAdmin flag follows the server only on Success; a failure is
                // logged with the whole result.
                if (res.Success)
                    calc.Course.ActiveAdmin = val;
                else
                    Console.WriteLine($"Course change active error {res}");
            }
            catch (Exception e)
            {
                Console.WriteLine("Course change cross min profit error " + e.Message);
            }
        }

        #region Best
        /// <summary>
        /// Fetches the full course for Selected into Calc. refresh calls it on every cycle, so Calc
        /// follows the server for as long as a row stays open.
        /// </summary>
        private async Task loadBest()
        {
            try
            {
                // Without a selection, Calc is left as it is; OnCourseClick has already cleared
                // it.
                if (Selected == null)
                    return;
                var response = await repository.GetCourse(Selected.Course.ID);
                // A response that is not Success, or a thrown call, keeps the previous Calc.
                if (response.Success)
                {
                    Calc = response.Value;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
        #endregion
        #endregion
    }
}
