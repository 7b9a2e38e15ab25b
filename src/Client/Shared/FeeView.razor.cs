/*
 * Shows an optional fee amount. When Amount is null nothing is rendered. With no usable currency
 * only the number is shown. Otherwise it goes through MoneyHtml in the currency's fee currency if
 * one is set.
 */
using Microsoft.AspNetCore.Components;
using shared;

namespace manager.client.Shared;

public partial class FeeView : ComponentBase
{
    [Parameter] public decimal? Amount { get; set; }
    [Parameter] public Currency Currency { get; set; }

    /// <summary>
    /// When FeeCurrencyID is set, FeeCurrency is used instead. If that navigation is null, the raw
    /// amount is shown.
    /// </summary>
    Currency currency => Currency is { FeeCurrencyID: { } } ? Currency?.FeeCurrency : Currency;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        if (Amount is { } )
        {
            if (this.currency is null) __builder.AddContent(0, Amount);
            else __builder.AddContent(1, MoneyHtml.Html(new(Amount.Value ,currency), MoneyFormatVariants.Long, Currency?.FeeCurrencyID is not null));
        }

    }
}
