// Stand-in for DevExpress Blazor (a commercial component library not served here): a form layout,
// drawn as a Bootstrap grid row.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace DevExpress.Blazor
{
    /// <summary>
    /// A form: a Bootstrap row holding DxFormLayoutItem columns. Data is the object the form edits;
    /// each item hands it to its content as the context.
    /// </summary>
    public class DxFormLayout : ComponentBase
    {
        /// <summary>The object the form edits, handed to the items' content.</summary>
        [Parameter]
        public object Data { get; set; }

        /// <summary>The items.</summary>
        [Parameter]
        public RenderFragment ChildContent { get; set; }

        /// <summary>CSS classes added to the layout's div.</summary>
        [Parameter]
        public string CssClass { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", string.IsNullOrWhiteSpace(CssClass) ? "dx-form-layout" : "dx-form-layout " + CssClass);
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row");
            builder.OpenComponent<CascadingValue<DxFormLayout>>(4);
            builder.AddComponentParameter(5, "Value", this);
            builder.AddComponentParameter(6, "ChildContent", ChildContent);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
