/*
 * Renders the header cell for the minimum-profit column: no filter, only ordering, plus four icons
 * that each pick a CourseDirects value. Clicking an icon stores the choice in Direct, which
 * decides the highlighting on the next render. The click then awaits the DirectSelected callback
 * so the parent can react. The caption is the fixed text "min%", and clicking it runs the base
 * class's click handler.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using shared;
using System;
using System.Threading.Tasks;
using shared.PFST;

namespace manager.client.Shared
{
    public class ColumnMinProfit : ColumnTemplateBase
    {
        /// <summary>
        /// Awaited on each icon click with the chosen direction; it may be left unset.
        /// </summary>
        [Parameter]
        public Func<CourseDirects, Task> DirectSelected { get; set; }
        /// <summary>
        /// Starts on MaxProfit, so the clock icon is highlighted on first render; only selectDirect
        /// changes it.
        /// </summary>
        CourseDirects Direct = CourseDirects.MaxProfit;
        protected override void OnInitialized()
        {
            Filtering = false;
            Ordering = true;
            // Set before base.OnInitialized so the column name and flags are in place when base
            // initialization runs.
            Name = "Course.MinProfit";

            base.OnInitialized();
        }
        /// <summary>
        /// Stores the direction first, so Direct already holds it while the callback runs. The
        /// EventCallback that wraps this call re-renders the component after the returned task
        /// completes.
        /// </summary>
        private async Task selectDirect(CourseDirects direct)
        {
            Direct = direct;
            if (DirectSelected != null) await DirectSelected(Direct);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!Visible) return;
            builder.OpenElement(0, "th");
            builder.AddAttribute(1, "rowspan", string.IsNullOrWhiteSpace(RowSpan) ? "" : RowSpan);
            builder.AddAttribute(2, "colspan", string.IsNullOrWhiteSpace(ColSpan) ? "" : ColSpan);
            builder.AddAttribute(3, "class", Class);
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "d-flex flex-column justify-content-between");
            // The fixed height, with space-between, spreads the two icon rows and the caption over
            // the cell.
            builder.AddAttribute(6, "style", "height:69px;");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "d-flex justify-content-around");
            builder.OpenElement(9, "span");
            // Each icon's lambda passes its own direction. The class expression shows the chosen
            // icon coloured and gives the others inactive-input.
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => selectDirect(CourseDirects.Forward)));
            builder.AddAttribute(11, "aria-hidden", "true");
            builder.AddAttribute(12, "title", "По шерсти");
            builder.AddAttribute(13, "class", "my-auto oi oi-circle-check course-direct-type " + (Direct == CourseDirects.Forward ? "text-success" : "inactive-input"));
            builder.CloseElement();
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => selectDirect(CourseDirects.Backward)));
            builder.AddAttribute(17, "aria-hidden", "true");
            builder.AddAttribute(18, "title", "Против шерсти");
            builder.AddAttribute(19, "class", "my-auto oi oi-circle-x course-direct-type " + (Direct == CourseDirects.Backward ? "text-danger" : "inactive-input"));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "d-flex justify-content-around");
            builder.OpenElement(23, "span");
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => selectDirect(CourseDirects.Neutral)));
            builder.AddAttribute(25, "aria-hidden", "true");
            builder.AddAttribute(26, "title", "Нейтральные");
            // Neutral and MaxProfit get no colour class when chosen; they only lose
            // inactive-input.
            builder.AddAttribute(27, "class", "my-auto oi oi-contrast course-direct-type " + (Direct == CourseDirects.Neutral ? "" : "inactive-input"));
            builder.CloseElement();
            builder.OpenElement(29, "span");
            builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => selectDirect(CourseDirects.MaxProfit)));
            builder.AddAttribute(31, "aria-hidden", "true");
            builder.AddAttribute(32, "title", "Актуальные");
            builder.AddAttribute(33, "class", "my-auto oi oi-clock course-direct-type " + (Direct == CourseDirects.MaxProfit ? "" : "inactive-input"));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(35, "span");
            builder.AddAttribute(36, "class", "pr-3 " + getClass());
            builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, click));
            // Uses a fixed caption; unlike the other columns, this one does not render
            // Data.Header.
            builder.AddContent(38, "min%");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
