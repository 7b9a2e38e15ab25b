/*
 * Renders a small centered spinner, which InvestReportDetails places in a table cell while its
 * rows load.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace manager.client.Shared
{
    public class Loading : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<div class=\"text-center\" style=\"width:85%;\"><div class=\"loadersmall\"></div></div>");
        }
    }
}
