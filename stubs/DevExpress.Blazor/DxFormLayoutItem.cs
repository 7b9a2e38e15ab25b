// Stand-in for DevExpress Blazor (a commercial component library not served here): one labelled
// cell of a form layout.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace DevExpress.Blazor
{
    /// <summary>
    /// A cell of a DxFormLayout: a Bootstrap column (ColSpanMd / ColSpanSm of 12, full width when
    /// neither is set) with the Caption as its label above its content. The content (Template, or
    /// else ChildContent) gets the layout's Data as its context.
    /// </summary>
    public class DxFormLayoutItem : ComponentBase
    {
        [CascadingParameter]
        private DxFormLayout Layout { get; set; }

        /// <summary>The label.</summary>
        [Parameter]
        public string Caption { get; set; }

        /// <summary>Columns (of 12) the item spans on medium and wider screens.</summary>
        [Parameter]
        public int ColSpanMd { get; set; }

        /// <summary>Columns (of 12) the item spans on small and wider screens.</summary>
        [Parameter]
        public int ColSpanSm { get; set; }

        /// <summary>CSS classes added to the item's div.</summary>
        [Parameter]
        public string CssClass { get; set; }

        /// <summary>The content; its context is the layout's Data.</summary>
        [Parameter]
        public RenderFragment<object> ChildContent { get; set; }

        /// <summary>The content in place of ChildContent; its context is the layout's Data.</summary>
        [Parameter]
        public RenderFragment<object> Template { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            var css = "mb-3";
            if (ColSpanSm > 0)
            {
                css += " col-sm-" + ColSpanSm;
            }
            if (ColSpanMd > 0)
            {
                css += " col-md-" + ColSpanMd;
            }
            if (ColSpanSm <= 0)
            {
                // Below the given breakpoint (or everywhere, when no span is given) the item takes the whole row.
                css += " col-12";
            }
            if (!string.IsNullOrWhiteSpace(CssClass))
            {
                css += " " + CssClass;
            }
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", css);
            if (!string.IsNullOrEmpty(Caption))
            {
                builder.OpenElement(2, "label");
                builder.AddAttribute(3, "class", "form-label");
                builder.AddContent(4, Caption);
                builder.CloseElement();
            }
            var content = Template ?? ChildContent;
            if (content != null)
            {
                builder.OpenElement(5, "div");
                builder.AddContent(6, content(Layout?.Data));
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}
