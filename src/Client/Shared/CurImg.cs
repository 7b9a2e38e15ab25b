/*
 * Renders a single img whose file under images/ is named from the payment system and currency
 * short names, with fixed None and Internal fallbacks.
 */
using Microsoft.AspNetCore.Components;
using shared;

namespace manager.client.Shared
{
    public class CurImg : ComponentBase
    {
        [Parameter] public Currency Currency { get; set; }

        [Parameter] public PaySysInfo System { get; set; }

        [Parameter] public string Class { get; set; }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "img");
            builder.AddAttribute(1, "class", Class);
            builder.AddAttribute(2, "src", "images/" + name() + ".png");
            builder.CloseElement();
        }

        private string name()
        {
            if (Currency == null)
            {
                return "None";
            }

            // An explicit System parameter overrides the currency's own payment system. A missing
            // or Internal system yields Internal.png; otherwise the two short names are
            // concatenated, for example system "ab" and currency "cd" give images/abcd.png.
            PaySysInfo sys = this.System ?? Currency?.PaySystem;

            if (sys != null && sys.ID != PaySystemIds.Internal)
            {
                return sys.SmallName + Currency.SmallName;
            }

            return "Internal";
        }
    }
}
