/*
 * Renders a three-button toggle that sets a currency's BalanceDirect to 100, 0 or -100 and marks
 * the current value as active. Clicks go through select, which writes the value into the shared
 * Currency object and then awaits OnSelect so the caller can react. Currencies that have a
 * BaseCurrencyID are drawn with grey outer buttons and ignore clicks. Nothing renders while
 * Currency is null.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using shared;
using System;
using System.Threading.Tasks;

namespace manager.client.Shared
{
    public class CurrencyBuySaleSettings : ComponentBase
    {
        [Parameter] public CurInfo Currency { get; set; }

        [Parameter] public Func<CurInfo, Task> OnSelect { get; set; }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            if (Currency != null)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "btn-group btn-group-toggle direct-buttons");
                builder.AddAttribute(2, "data-toggle", "buttons");

                builder.OpenElement(3, "label");
                // Stopping propagation keeps the click from reaching handlers on enclosing
                // elements.
                builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await select(100)));
                builder.AddEventStopPropagationAttribute(5, "onclick", true);
                // The outer buttons are green or red only for currencies without a base currency;
                // the button is active when BalanceDirect is exactly 100.
                builder.AddAttribute(6, "class", "btn " + (Currency.Currency.BaseCurrencyID == null ? "btn-outline-success" : "btn-outline-secondary") + " " + (Currency.Currency.BalanceDirect == 100 ? "active" : ""));
                builder.AddMarkupContent(7, "<input type=\"radio\" name=\"options\" id=\"option1\" autocomplete=\"off\">\n            <span title=\"Набор\" class=\"my-auto oi oi-account-login\" aria-hidden=\"true\"></span>");
                builder.CloseElement();
                builder.AddMarkupContent(8, "\n        ");
                builder.OpenElement(9, "label");
                builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await select(0)));
                builder.AddEventStopPropagationAttribute(11, "onclick", true);
                // The middle button is always grey and is active when BalanceDirect is 0.
                builder.AddAttribute(12, "class", "btn btn-outline-secondary " + (Currency.Currency.BalanceDirect == 0 ? "active" : ""));
                builder.AddMarkupContent(13, "<input type=\"radio\" name=\"options\" id=\"option2\" autocomplete=\"off\">\n            <span title=\"Норм\" class=\"my-auto oi oi-fullscreen-exit\" aria-hidden=\"true\"></span>");
                builder.CloseElement();
                builder.AddMarkupContent(14, "\n        ");
                builder.OpenElement(15, "label");
                builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await select(-100)));
                builder.AddEventStopPropagationAttribute(17, "onclick", true);
                builder.AddAttribute(18, "class", "btn " + (Currency.Currency.BaseCurrencyID == null ? "btn-outline-danger" : "btn-outline-secondary") + " " + (Currency.Currency.BalanceDirect == -100 ? "active" : ""));
                builder.AddMarkupContent(19, "<input type=\"radio\" name=\"options\" id=\"option3\" autocomplete=\"off\">\n            <span title=\"Слив\" class=\"my-auto oi oi-external-link\" aria-hidden=\"true\"></span>");
                builder.CloseElement();

                builder.CloseElement();
            }
        }

        /// <summary>
        /// The value is changed in place on the passed object before the callback runs, so OnSelect
        /// sees the new direction. No saving happens here. Because each handler's EventCallback is
        /// bound to this component, it re-renders after select finishes and the active class
        /// follows.
        /// </summary>
        private async Task select(int direction)
        {
            if (Currency.Currency.BaseCurrencyID != null)
            {
                return;
            }

            Currency.Currency.BalanceDirect = direction;

            if (OnSelect != null)
            {
                await OnSelect(Currency);
            }
        }
    }
}
