/*
 * Renders the cost-balance page as a hand-built render tree: a page template with two tabs, the
 * first pairing a cost-balance list with a details card and the second hosting the dividend
 * settings. The list component is captured into a field when it renders and is passed to the
 * details card as a cascading value. When the list reports a selected line, the page re-renders,
 * and the card's switch picks the details component that matches that line's operation type.
 */
using manager.client.Shared;
using manager.client.Templates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using shared;

namespace manager.client.Pages 
{
    [Route("/costbalances")]
    public class CostBalancesPage : ComponentBase
    {
        /// <summary>
        /// Set by the reference capture once the list component has rendered; each render of the
        /// details card reads its Selected line from here.
        /// </summary>
        private CostBalanceList? list {get; set;} = null;

        /// <summary>
        /// Sequence numbers are fixed literals so that Blazor's diff can match frames between
        /// renders; generating or renumbering them would make it rebuild subtrees it could
        /// otherwise reuse.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTemplate>(0);
            builder.AddComponentParameter(1, "TitleText", "Расчет прибыли и себестоимости");
            builder.AddAttribute(2, "Tabs", (RenderFragment)(tabs =>
            {
                tabs.OpenComponent<TabNode>(3);
                tabs.AddComponentParameter(4, "Title", "Расчеты");
                tabs.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenElement(6, "div");
                    content.AddAttribute(7, "class", "row pr-3 pb-3 d-flex flex-fill");

                    content.OpenElement(8, "div");
                    content.AddAttribute(9, "class", "col-sm-6");
                    content.OpenComponent<CostBalanceList>(10);
                    // The list invokes this callback when a line is chosen, and that is what
                    // prompts the details card to re-render.
                    content.AddComponentParameter(11, "SelectedLine", new Func<CostBalance, Task>(onSelect));
                    content.AddComponentReferenceCapture(12, value => list = (CostBalanceList)value);
                    content.CloseComponent();
                    content.CloseElement();

                    content.AddMarkupContent(13, "\n                ");

                    content.OpenElement(14, "div");
                    content.AddAttribute(15, "class", "card col-sm-6 px-0 d-flex");
                    content.OpenElement(16, "div");
                    content.AddAttribute(17, "class", "card-body d-flex");
                    content.OpenComponent<CascadingValue<CostBalanceList>>(18);
                    content.AddComponentParameter(19, "Value", list);
                    content.AddComponentParameter(20, "ChildContent", (RenderFragment)(details =>
                    {
                        // Only the Cost and Dividend operation types get a details component; any
                        // other type, or no selected line, leaves the card body empty.
                        switch (list.Selected?.OperationType)
                        {
                            case ObjectLinkTypes.Cost:
                                details.OpenComponent<CostInfo>(21);
                                details.CloseComponent();
                                break;
                            case ObjectLinkTypes.Dividend:
                                details.OpenComponent<DividendInfo>(22);
                                details.CloseComponent();
                                break;
                        }
                    }));
                    content.CloseComponent();
                    content.CloseElement();
                    content.CloseElement();

                    content.CloseElement();
                }));
                tabs.CloseComponent();

                tabs.AddMarkupContent(23, "\n        ");

                tabs.OpenComponent<TabNode>(24);
                tabs.AddComponentParameter(25, "Title", "Настройки начислений");
                tabs.AddAttribute(26, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<DividendSettings>(27);
                    content.CloseComponent();
                }));
                tabs.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Re-rendering the page rebuilds the cascading value and the switch, so the details card
        /// follows the list's current selection.
        /// </summary>
        private async Task onSelect(CostBalance line)
        {
            StateHasChanged();
        }
    }
}
