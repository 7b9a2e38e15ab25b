/*
 * Lists robot debug lines in reverse list order. Each line is a row with the formatted stamp and
 * step on the left and the text on the right, followed by a rule. A null list shows the Loading
 * component instead.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using templates;

namespace manager.client.Shared
{
    public class RobotDebugView : ComponentBase
    {
        [Parameter]
        public List<RobotDebugLine> Lines { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Lines == null)
            {
                builder.OpenComponent<Loading>(0);
                builder.CloseComponent();
                return;
            }

            // Walking down from Count - 1 puts the last entry at the top. An empty list renders
            // nothing, unlike null.
            for (int index = Lines.Count - 1; index >= 0; index--)
            {
                RobotDebugLine line = Lines[index];

                builder.OpenElement(1, "div");
                builder.AddAttribute(2, "class", "row mx-1");

                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "col-2");
                builder.AddContent(5, XDateTime.View(line.Stamp, null));
                builder.AddMarkupContent(6, "<br>step ");
                builder.AddContent(7, line.Step);
                builder.CloseElement();

                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "col-10");
                builder.AddContent(10, line.Text);
                builder.CloseElement();

                builder.CloseElement();
                // The rule follows every row, so the bottom row gets one too.
                builder.AddMarkupContent(11, "<hr>");
            }
        }
    }
}
