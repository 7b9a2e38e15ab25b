/*
 * Renders an exchange's state history as a list with one item per entry of StateLines, in their
 * stored order. Each item shows the timestamp formatted by XDateTime.View, the numeric state code
 * followed by the text from XExchangeState.Html, and the state description on a second row.
 * Nothing is rendered when Exchange or its StateLines is null.
 */
using Microsoft.AspNetCore.Components;
using shared;

namespace manager.client.Shared;

public partial class ExchangeStateHistory : ComponentBase
{
    [Parameter] public Exchange Exchange { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        if (Exchange?.StateLines != null)
        {
            __builder.OpenElement(0, "ul");
            __builder.AddAttribute(1, "class", "list-group small pr-0");
            // Every iteration reuses sequence numbers 2 to 14, because Blazor ties sequence
            // numbers to source positions, not to loop passes.
            foreach (var l in Exchange.StateLines)
            {
                __builder.OpenElement(2, "li");
                __builder.AddAttribute(3, "class", "list-group-item d-flex flex-column lh-condensed p-2");
                __builder.OpenElement(4, "div");
                __builder.OpenElement(5, "span");
                __builder.AddContent(6, XDateTime.View(l.Stamp));
                __builder.CloseElement();
                __builder.AddMarkupContent(7, "\n                    ");
                __builder.OpenElement(8, "span");
                __builder.AddContent(9, (int) l.State);
                __builder.AddContent(10, " ");
                __builder.AddContent(11, XExchangeState.Html(l.State));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(12, "\n                ");
                __builder.OpenElement(13, "div");
                __builder.AddContent(14, l.StateDescription);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
    }
}
