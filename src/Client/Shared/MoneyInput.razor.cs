/*
 * Edits a decimal sum as a number input, rounded to the currency's payment precision. The value is
 * written in invariant format. On change, the entered value is parsed with the invariant culture
 * and rounded through binded, and the rounded Sum is passed to the parent via SumChanged for
 * two-way binding. Without a currency, the sum is not rounded and the step is 0.01.
 */
using Microsoft.AspNetCore.Components;
using shared;

namespace manager.client.Shared;

public class MoneyInput:ComponentBase
{
    [Parameter] public Currency Currency { get; set; }
    [Parameter] public string Holder { get; set; }
    [Parameter] public string Label { get; set; }
    [Parameter] public string Class { get; set; }
    [Parameter] public decimal Sum { get; set; }
    [Parameter] public EventCallback<decimal> SumChanged { get; set; }
    
    /// <summary>
    /// Rounds with Math.Round on a decimal, which by default rounds halves to even. With
    /// PayRoundDecimal 2, 12.345 becomes 12.34 and 12.355 becomes 12.36.
    /// </summary>
    protected decimal binded
    {
        get
        {
            if (Currency is null)
                return Sum;
            
            return Math.Round(Sum, Currency.PayRoundDecimal);
        }
        set
        {
            if (Currency is null)
                Sum = value;
            else
                Sum = Math.Round(value, Currency.PayRoundDecimal);
        }
    }
    
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "input");
        __builder.AddAttribute(1, "type", "number");
        __builder.AddAttribute(2, "class", "form-control text-right " + Class);
        __builder.AddAttribute(3, "placeholder", Holder);
        __builder.AddAttribute(4, "aria-label", Label);
        // The step matches the rounding precision: PayRoundDecimal 2 gives 10^-2 = 0.01, and 0
        // gives whole units.
        __builder.AddAttribute(5, "step", (Currency is null ? 0.01 : Math.Pow(10, - Currency.PayRoundDecimal)));
        __builder.AddAttribute(6, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Sum, System.Globalization.CultureInfo.InvariantCulture));
        // The change is parsed with the invariant culture, rounded through binded, and handed to
        // the parent by SumChanged.
        __builder.AddAttribute<Microsoft.AspNetCore.Components.ChangeEventArgs>(7, "onchange", Microsoft.AspNetCore.Components.EventCallbackFactoryBinderExtensions.CreateBinder<decimal>(Microsoft.AspNetCore.Components.EventCallback.Factory, this, __value => { binded = __value; return SumChanged.InvokeAsync(Sum); }, Sum, System.Globalization.CultureInfo.InvariantCulture));
        __builder.SetUpdatesAttributeName("value");
        __builder.CloseElement();
    }
}
