/*
 * Renders a read-only card for the Transfer parameter as a flush list-group. It has four rows:
 * payment system with its active icon and the status, sender and recipient records, sent and
 * received amounts, and the description. Until both PaySystem and Currency are present, a Loading
 * component is shown instead.
 */
#pragma warning disable 1591

using manager.client.Templates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using shared;
using templates;

namespace manager.client.Shared
{
    /// <summary>
    /// Просмотр данных трансфера
    /// </summary>
    public partial class TransferInfo : ComponentBase
    {
        // Просматриваемый трансфер
        [Parameter]
        public Transfer Transfer { get; set; }

        // Разметка карточки трансфера
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The rows below dereference PaySystem and Currency directly, so both must be
            // non-null. A null Transfer also lands here through the ?. operators.
            if (Transfer?.PaySystem == null || Transfer?.Currency == null)
            {
                builder.OpenComponent<Loading>(0);
                builder.CloseComponent();
                // The early return means no card frames are emitted while loading; sequence
                // numbers 1 and up belong only to the full card.
                return;
            }

            builder.OpenElement(1, "ul");
            builder.AddAttribute(2, "class", "list-group list-group-flush");

            // Платежная система и статус
            builder.OpenElement(3, "li");
            builder.AddAttribute(4, "class", "list-group-item d-flex justify-content-between lh-condensed");
            builder.AddMarkupContent(5, "<div><h6 class=\"mb-0\">Платежная система</h6></div>\n            ");
            builder.OpenElement(6, "strong");
            builder.AddContent(7, Transfer.PaySystem.LongName);
            builder.AddMarkupContent(8, "\n                ");
            builder.OpenElement(9, "span");
            // The icon depends on PaySystem.Active. For example, true gives "ml-2 oi oi-flash
            // text-success", and false gives "ml-2 oi oi-media-pause text-danger".
            builder.AddAttribute(10, "class", "ml-2 oi " + (Transfer.PaySystem.Active ? "oi-flash text-success" : "oi-media-pause text-danger"));
            builder.AddAttribute(11, "title", Transfer.PaySystem.Active ? "Платежка в активном состоянии" : "Платежи приостановлены");
            builder.AddAttribute(12, "aria-hidden", "true");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(13, "\n            ");
            builder.AddMarkupContent(14, "<div><h6 class=\"mb-0\">Статус</h6></div>\n            ");
            builder.OpenElement(15, "strong");
            // State is added as content, so its string form is what gets shown.
            builder.AddContent(16, Transfer.State);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(17, "\n        ");

            // Отправитель и получатель
            builder.OpenElement(18, "li");
            builder.AddAttribute(19, "class", "list-group-item d-flex justify-content-between lh-condensed");
            builder.AddMarkupContent(20, "<div><h6 class=\"mb-0\">Отправитель</h6></div>\n            ");
            builder.OpenElement(21, "strong");
            // Source and Dest may be null; in that case ?. yields null and the strong element
            // stays empty.
            builder.AddContent(22, Transfer.Source?.Record);
            builder.CloseElement();
            builder.AddMarkupContent(23, "\n            ");
            builder.AddMarkupContent(24, "<div><h6 class=\"mb-0\">Получатель</h6></div>\n            ");
            builder.OpenElement(25, "strong");
            builder.AddContent(26, Transfer.Dest?.Record);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(27, "\n        ");

            // Суммы
            builder.OpenElement(28, "li");
            builder.AddAttribute(29, "class", "list-group-item d-flex justify-content-between lh-condensed");
            builder.AddMarkupContent(30, "<div><h6 class=\"mb-0\">Отправлено</h6></div>\n            ");
            builder.OpenElement(31, "strong");
            // A zero sum renders the default MarkupString, which leaves the cell empty instead of
            // a formatted zero. Both amounts are formatted with the transfer's single CurrencyID
            // and Currency.
            builder.AddContent(32, Transfer.SumSource != 0
                ? MoneyHtml.Html(new Money(Transfer.SumSource, Transfer.CurrencyID, Transfer.Currency), MoneyFormatVariants.Pay, true)
                : default(MarkupString));
            builder.CloseElement();
            builder.AddMarkupContent(33, "\n            ");
            builder.AddMarkupContent(34, "<div><h6 class=\"mb-0\">Получено</h6></div>\n            ");
            builder.OpenElement(35, "strong");
            // The same rule applies to SumDest: for example, SumDest 0 leaves "Получено" blank
            // even when SumSource is set.
            builder.AddContent(36, Transfer.SumDest != 0
                ? MoneyHtml.Html(new Money(Transfer.SumDest, Transfer.CurrencyID, Transfer.Currency), MoneyFormatVariants.Pay, true)
                : default(MarkupString));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(37, "\n        ");

            // Описание
            builder.OpenElement(38, "li");
            builder.AddAttribute(39, "class", "list-group-item d-flex justify-content-between lh-condensed");
            builder.AddMarkupContent(40, "<div><h6 class=\"mb-0\">Описание</h6></div>\n            ");
            builder.OpenElement(41, "strong");
            builder.AddContent(42, Transfer.Description);
            builder.CloseElement();
            builder.CloseElement();

            // Closes the ul opened at the start of the card.
            builder.CloseElement();
        }
    }
}
