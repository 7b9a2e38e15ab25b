/*
 * Shows one course, chosen by the route id, and keeps it current by polling the repository through
 * PageRefresh. Each successful poll stores the returned CourseCalc and re-renders the page. The
 * header shows the source and destination currencies with their prices, reserve states and balance
 * icons. The body passes the page itself as a cascading value to CourseEdit and CourseInfo, adds
 * currency stream panels, and draws a history chart on a canvas through JS interop, at most once
 * per chart period. A popup shows the calculation's debug markup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Blazor;
using manager.client.Shared;
using manager.client.Templates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using shared;
using templates;

namespace manager.client.Pages
{
    /// <summary>
    /// The route segment binds to id as a string. refresh and CourseID parse it with int.Parse, so
    /// a non-numeric id throws there.
    /// </summary>
    [Route("/course/{id}")]
    public class CoursePage : ComponentBase, IDisposable, ICoursePage
    {
        [Inject]
        IJSRuntime jsRuntime { get; set; } = null!;
        [Inject]
        LocalStorage storage { get; set; } = null!;
        [Inject]
        NavigationManager UriHelper { get; set; } = null!;
        [Inject]
        IManagerRepository repository { get; set; } = null!;

        [Parameter]
        public string id { get; set; } = null!;
        /// <summary>
        /// Derived from Calc, so it stays null until the first successful refresh.
        /// </summary>
        public Course? Last => Calc?.Course;
        public CourseCalc? Calc { get; set; }
        /// <summary>
        /// Nothing in this class assigns it. While it is null no reference line is sent to the
        /// chart and zeroFactor is 0.
        /// </summary>
        public ViewActualOuterCourses? ZeroCourse { get; set; }
        public Course? Advance { get; set; }
        PageRefresh? refresher;
        CourseInfo info { get; set; } = null!;
        CourseEdit edit { get; set; } = null!;
        /// <summary>
        /// FromCur and ToCur are not assigned in this class either. They gate the price details in
        /// the header and the stream panels in the body.
        /// </summary>
        public CurInfo? FromCur { get; set; }
        public CurInfo? ToCur { get; set; }
        /// <summary>
        /// Starts at DateTime.MinValue, so the first successful refresh passes the throttle check
        /// and draws the chart at once.
        /// </summary>
        DateTime lastChartRefreshed;
        TimeSpan chartRefreshPeriod;
        bool debugVisible;

        /// <summary>
        /// The popup's Visible is bound to debugVisible, and VisibleChanged writes back through
        /// setDebugVisible, so closing the popup clears the flag.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTemplate>(0);
            builder.AddAttribute(1, "Title", (RenderFragment)RenderTitle);
            builder.AddAttribute(36, "Actions", (RenderFragment)RenderActions);
            builder.AddAttribute(42, "Content", (RenderFragment)RenderContent);
            builder.CloseComponent();
            builder.AddMarkupContent(86, "\n\n");
            builder.OpenComponent<DxPopup>(87);
            builder.AddComponentParameter(88, "HeaderText", "Расчет курса");
            builder.AddComponentParameter(89, "CssClass", "big-popup");
            builder.AddComponentParameter(90, "Visible", debugVisible);
            builder.AddComponentParameter(91, "VisibleChanged", EventCallback.Factory.Create<bool>(this, setDebugVisible));
            builder.AddAttribute(92, "BodyContentTemplate", (RenderFragment<IPopupElementInfo>)RenderDebug);
            builder.CloseComponent();
        }

        void RenderTitle(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(2, "\n        Настройка курса # ");
            // Shows an ID only when the course is a ReferenceObject<int>; otherwise the cast gives
            // null and nothing is written.
            builder.AddContent(3, (this.Last as ReferenceObject<int>)?.ID);
            builder.AddMarkupContent(4, "\n        ");
            builder.OpenComponent<NavLink>(5);
            builder.AddComponentParameter(6, "class", "btn btn-outline-secondary mx-2");
            // Before data arrives, From is null, so the link points to plain "currency/".
            builder.AddComponentParameter(7, "href", "currency/" + Last?.From?.ID);
            builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderFromLink);
            builder.CloseComponent();
            builder.AddMarkupContent(20, "\n        <span class=\"oi oi-chevron-right\" style=\"color:gray; top:5px;\"></span>\n        ");
            builder.OpenComponent<NavLink>(21);
            builder.AddComponentParameter(22, "class", "btn btn-outline-secondary mx-2");
            builder.AddComponentParameter(23, "href", "currency/" + Last?.To?.ID);
            builder.AddAttribute(24, "ChildContent", (RenderFragment)RenderToLink);
            builder.CloseComponent();
        }

        void RenderFromLink(RenderTreeBuilder builder)
        {
            builder.AddContent(9, Last?.From?.Name);
            builder.AddMarkupContent(10, "<span class=\"indent\"></span>");
            if (FromCur != null) {
                builder.OpenElement(11, "span");
                builder.AddAttribute(12, "class", "pr-2");
                // Uses Price in its own currency, falling back to 0 when null, and the
                // receive-side reserve state. The icon is picked from SourceDirect; for any other
                // direction no icon is shown.
                builder.AddContent(13, MoneyHtml.Html(storage.DisplaySum(FromCur.Price ?? 0, FromCur.PriceCurrency), MoneyFormatVariants.Calculation, true));
                builder.CloseElement();
                builder.AddMarkupContent(14, "\n                ");
                builder.OpenElement(15, "span");
                builder.AddAttribute(16, "class", "pr-4");
                builder.AddContent(17, ReserveStateHtml.Html(FromCur.ReserveStateReceive));
                builder.CloseElement();
                if (Calc != null && Calc.SourceDirect == BalanceDirects.Input) { builder.AddMarkupContent(18, "<i class=\"material-icons balance-icon-title\">money_off</i>"); }
                else if (Calc != null && Calc.SourceDirect == BalanceDirects.Onput) { builder.AddMarkupContent(19, "<i class=\"material-icons balance-icon-title\">add_shopping_cart</i>"); }
            }
        }

        void RenderToLink(RenderTreeBuilder builder)
        {
            builder.AddContent(25, Last?.To?.Name);
            builder.AddMarkupContent(26, "<span class=\"indent\"></span>");
            if (ToCur != null) {
                builder.OpenElement(27, "span");
                builder.AddAttribute(28, "class", "pr-2");
                // The destination side uses CostPrice rather than Price, together with the
                // send-side reserve state and DestDirect.
                builder.AddContent(29, MoneyHtml.Html(storage.DisplaySum(ToCur.CostPrice ?? 0, ToCur.PriceCurrency), MoneyFormatVariants.Calculation, true));
                builder.CloseElement();
                builder.AddMarkupContent(30, "\n                ");
                builder.OpenElement(31, "span");
                builder.AddAttribute(32, "class", "pr-4");
                builder.AddContent(33, ReserveStateHtml.Html(ToCur.ReserveStateSend));
                builder.CloseElement();
                if (Calc != null && Calc.DestDirect == BalanceDirects.Input) { builder.AddMarkupContent(34, "<i class=\"material-icons balance-icon-title\">money_off</i>"); }
                else if (Calc != null && Calc.DestDirect == BalanceDirects.Onput) { builder.AddMarkupContent(35, "<i class=\"material-icons balance-icon-title\">add_shopping_cart</i>"); }
            }
        }

        void RenderActions(RenderTreeBuilder builder)
        {
            builder.OpenElement(37, "span");
            builder.AddAttribute(38, "class", "oi oi-bug small-btn");
            builder.AddAttribute(39, "aria-hidden", "true");
            builder.AddAttribute(40, "title", "");
            // The bug icon is the only way to open the debug popup.
            builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, openDebug));
            builder.CloseElement();
        }

        void RenderContent(RenderTreeBuilder builder)
        {
            // Children such as CourseEdit and CourseInfo can receive this page as a cascading
            // parameter and read Calc, Last and the currency info from it.
            builder.OpenComponent<CascadingValue<CoursePage>>(43);
            builder.AddComponentParameter(44, "Value", this);
            builder.AddComponentParameter(45, "ChildContent", (RenderFragment)RenderContentBody);
            builder.CloseComponent();
        }

        void RenderContentBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "row");
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "col-sm-6");
            builder.OpenComponent<CourseEdit>(50);
            builder.AddComponentParameter(51, "OnCancel", (Action)cancelEdit);
            // The reference captures are filled during rendering; Dispose later uses the captured
            // info.
            builder.AddComponentReferenceCapture(52, value => edit = (CourseEdit)value);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(53, "\n                ");
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "col-sm-6 pl-0");
            builder.OpenComponent<CourseInfo>(56);
            builder.AddComponentReferenceCapture(57, value => info = (CourseInfo)value);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            // This section appears when either side is known. Each column still writes its heading
            // even if its side is null, and each stream panel marks the opposite currency's ID as
            // Selected.
            if (FromCur != null || ToCur != null) {
                builder.OpenElement(58, "div");
                builder.AddAttribute(59, "class", "row small");
                builder.OpenElement(60, "div");
                builder.AddAttribute(61, "class", "col-sm");
                builder.OpenElement(62, "h6");
                builder.AddMarkupContent(63, "Получаем ");
                builder.AddContent(64, FromCur?.Currency.Name);
                builder.CloseElement();
                if (FromCur != null) {
                    builder.OpenElement(65, "div");
                    builder.AddAttribute(66, "class", "row");
                    builder.OpenComponent<CurrencyStreams>(67);
                    builder.AddComponentParameter(68, "ShowAverageSum", false);
                    builder.AddComponentParameter(69, "Class", "col-sm");
                    builder.AddComponentParameter(70, "Currency", FromCur);
                    builder.AddComponentParameter(71, "Selected", ToCur?.Currency.ID);
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(72, "\n                    ");
                builder.OpenElement(73, "div");
                builder.AddAttribute(74, "class", "col-sm pl-0");
                builder.OpenElement(75, "h6");
                builder.AddMarkupContent(76, "Отдаем ");
                builder.AddContent(77, ToCur?.Currency.Name);
                builder.CloseElement();
                if (ToCur != null) {
                    builder.OpenElement(78, "div");
                    builder.AddAttribute(79, "class", "row");
                    builder.OpenComponent<CurrencyStreams>(80);
                    builder.AddComponentParameter(81, "ShowAverageSum", false);
                    builder.AddComponentParameter(82, "Class", "col-sm");
                    builder.AddComponentParameter(83, "Currency", ToCur);
                    builder.AddComponentParameter(84, "Selected", FromCur?.Currency.ID);
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            // The canvas id must match the string passed to ShowCourseHistoryChart and
            // disposeChart.
            builder.AddMarkupContent(85, "<div class=\"row\" style=\"width:99%\"><div class=\"col pr-0\"><canvas id=\"courseHistoryChart\" width=\"400\" height=\"100\"></canvas></div></div>");
        }

        /// <summary>
        /// Calc.Debug is inserted as raw markup, not encoded, and becomes an empty string while
        /// Calc is null.
        /// </summary>
        RenderFragment RenderDebug(IPopupElementInfo context) => builder => builder.AddContent(93, debugHtml);

        void setDebugVisible(bool value) {
            debugVisible = value;
        }

        /// <summary>
        /// Polling stops first. The chart disposal is then requested from JS without awaiting it,
        /// and finally the captured CourseInfo is disposed.
        /// </summary>
        public void Dispose()
        {
            refresher?.Dispose();
            jsRuntime.InvokeAsync<bool>( "JsFunctions.disposeChart", "courseHistoryChart");
            info.Dispose();
        }

        protected override void OnInitialized() {
            chartRefreshPeriod = TimeSpan.FromSeconds(10);
            // The period passed to PageRefresh.Run is 3000, while the chart throttle is 10
            // seconds, so most polls update the data without redrawing the chart.
            refresher = PageRefresh.Run(refresh, 3000);
        }

        protected async Task refresh() {
            try
            {
                // A Code of 0 counts as success. Any other code leaves Calc and the chart as they
                // were.
                var calc_r = await repository.GetCourse(int.Parse(id));

                if (calc_r.Code == 0){
                    Calc = calc_r.Value;
                    // The page is re-rendered before the chart work, so the new figures appear
                    // while the JS call is still pending.
                    base.StateHasChanged();

                    // Same scale as the chart values. With BaseDest 100 and Factor 4 the result is
                    // 100 / 4 = 25. With BaseDest 0, BaseSource 2 and Factor 4 it is 2 * 4 = 8. If
                    // the expression is null, the fallback is 1 in the first form and 0 in the
                    // second.
                    decimal zeroFactor= ZeroCourse == null 
                        ? 0 
                        : ( Last!.BaseDest > 0
                            ? Last.BaseDest / ZeroCourse.Factor ?? 1
                            : Last.BaseSource * ZeroCourse.Factor ?? 0
                        );
                    // Redraws only after more than chartRefreshPeriod has passed. For example,
                    // with the last draw at 12:00:00, a poll at 12:00:07 gives 11:59:57, which is
                    // not later, so the draw is skipped.
                    if (Time.Now - this.chartRefreshPeriod > lastChartRefreshed) {
                        var labels = Last!.Lines.Select(l => XDateTime.View(l.Stamp, "MM-dd HH:mm")).ToList();
                        // Each history line is converted with the same base rule as zeroFactor, so
                        // the curve and the reference line can be compared directly.
                        var values = Last.Lines.Select(l => Last.BaseDest > 0 ? Last.BaseDest / l.Factor : Last.BaseSource * l.Factor).ToList();
                        // The label follows which base is positive, so it names the destination
                        // amount or the source amount.
                        var label_zero = Last.BaseDest > 0 ? $"Получаем за {Last.BaseDest} {Last.To!.SmallName}" : $"Отдаем за {Last.BaseSource} {Last.From!.SmallName}";
                        // Two points at the first and last stamps make a flat line at zeroFactor.
                        // When Lines is empty, First() throws and the catch below handles it.
                        var zero_values = ZeroCourse == null ? null : new List<V2> { 
                            new V2 {x = XDateTime.View(Last.Lines.First().Stamp, "MM-dd HH:mm"), y = zeroFactor},
                            new V2 {x = XDateTime.View(Last.Lines.Last().Stamp, "MM-dd HH:mm"), y = zeroFactor},
                        };

                        await jsRuntime.InvokeAsync<bool>("JsFunctions.ShowCourseHistoryChart", "courseHistoryChart", labels, values, label_zero, zero_values);

                        // Set only after the JS call returns, so a failed draw is tried again on
                        // the next refresh.
                        lastChartRefreshed = templates.Time.Now;
                    }                
                }

            }
            catch (Exception e)
            {
                // Every exception, including a parse failure of id, is written to the console and
                // swallowed, so refresh returns normally.
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// A chart point sent to JS: x uses the same "MM-dd HH:mm" format as the labels, and y is
        /// the converted value.
        /// </summary>
        public class V2 {
            public string x { get; set; } = null!;
            public decimal y { get; set; }
        }

        void cancelEdit() {
            // Passed to CourseEdit as OnCancel; it returns to the course list without forcing a
            // reload.
            this.UriHelper.NavigateTo("/courses", false, false);
        }
        /// <summary>
        /// Parses id again on each read, so it throws for the same ids that refresh cannot parse.
        /// </summary>
        public int CourseID { get => int.Parse(id); }

        /// <summary>
        /// An explicit re-render is needed so the popup picks up the new Visible value.
        /// </summary>
        void openDebug() {
            this.debugVisible = true;
            StateHasChanged();
        }
        MarkupString debugHtml => new MarkupString(Calc?.Debug ?? "");
    }
}
