// Stand-in for DevExpress Blazor (a commercial component library not served here): a button,
// drawn as a Bootstrap button.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace DevExpress.Blazor
{
    /// <summary>
    /// A &lt;button class="btn btn-{style}"&gt; showing Text that calls Click. RenderStyle picks
    /// the Bootstrap colour (Primary by default), RenderStyleMode Outline draws only its outline.
    /// </summary>
    public class DxButton : ComponentBase
    {
        /// <summary>The button's text.</summary>
        [Parameter]
        public string Text { get; set; }

        /// <summary>Called on a click.</summary>
        [Parameter]
        public EventCallback<MouseEventArgs> Click { get; set; }

        /// <summary>The colour (Primary by default).</summary>
        [Parameter]
        public ButtonRenderStyle RenderStyle { get; set; } = ButtonRenderStyle.Primary;

        /// <summary>Outline draws the colour only on the border and text.</summary>
        [Parameter]
        public ButtonRenderStyleMode? RenderStyleMode { get; set; }

        /// <summary>False disables the button.</summary>
        [Parameter]
        public bool Enabled { get; set; } = true;

        /// <summary>CSS classes added to the button.</summary>
        [Parameter]
        public string CssClass { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var style = RenderStyle.ToString().ToLowerInvariant();
            var css = RenderStyleMode == ButtonRenderStyleMode.Outline ? "btn btn-outline-" + style : "btn btn-" + style;
            if (!string.IsNullOrWhiteSpace(CssClass))
            {
                css += " " + CssClass;
            }
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", css);
            builder.AddAttribute(3, "disabled", !Enabled);
            builder.AddAttribute(4, "onclick", Click);
            builder.AddContent(5, Text);
            builder.CloseElement();
        }
    }
}
