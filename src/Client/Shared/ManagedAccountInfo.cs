/*
 * Renders a Bootstrap card that lists one managed account as caption and value rows. The card is
 * built by hand in BuildRenderTree rather than from markup. Plain text rows go through the static
 * line helper. Rows that need a link, formatted money, a tags component or a button are written
 * inline, each with its own range of sequence numbers. The component keeps no state of its own: it
 * redraws from the Account parameter and passes the button click to the parent through
 * OnSendCreds.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using shared;

namespace manager.client.Shared
{
    /// <summary>
    /// Read-only card of a managed account: its payment system, currency, account record,
    /// balances, state and access data. The "Доступ" button raises OnSendCreds, where the page asks
    /// for the PIN before the access data are sent.
    /// </summary>
    public class ManagedAccountInfo : ComponentBase
    {
        /// <summary>
        /// Null until the parent has loaded the account; in that case BuildRenderTree shows only
        /// the loading indicator.
        /// </summary>
        [Parameter]
        public PaySysManagedAccount Account { get; set; }

        [Parameter]
        public Func<Task> OnSendCreds { get; set; }

        /// <summary>
        /// Click handler for the access button; when no callback is supplied, a click does nothing.
        /// </summary>
        async Task sendCreds()
        {
            if (OnSendCreds != null)
                await OnSendCreds();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Every later row reads members of Account, so a null account renders only the Loading
            // component and returns.
            if (Account == null)
            {
                builder.OpenComponent<Loading>(0);
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "card");
            builder.OpenElement(3, "ul");
            builder.AddAttribute(4, "class", "list-group list-group-flush");

            line(builder, "Наименование", Account.Name);
            line(builder, "Платежная система", Account.PaySystem?.AdminName);
            line(builder, "Валюта", Account.Currency?.AdminName);

            // This row is written inline because it mixes a link from ObjectLinkExt.HLink with the
            // plain sub-record text; when Account.Account is null, the row still appears with an
            // empty value.
            builder.OpenElement(10, "li");
            builder.AddAttribute(11, "class", "list-group-item d-flex justify-content-between lh-condensed");
            builder.AddMarkupContent(12, "<div class=\"text-muted\">Счет</div>");
            builder.OpenElement(13, "div");
            if (Account.Account != null)
            {
                builder.AddContent(14, ObjectLinkExt.HLink(Account.Account.Link, Account.Account.Record));
                builder.AddContent(15, " " + Account.Account.SubRecord);
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(20, "li");
            builder.AddAttribute(21, "class", "list-group-item d-flex justify-content-between lh-condensed");
            builder.AddMarkupContent(22, "<div class=\"text-muted\">Баланс</div>");
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "sum");
            // The operative balance passes true as the last flag, while the free and blocked
            // amounts below pass false.
            builder.AddContent(25, MoneyHtml.Html(Account.Operative, MoneyFormatVariants.Pay, true));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(30, "li");
            builder.AddAttribute(31, "class", "list-group-item d-flex justify-content-between lh-condensed");
            builder.AddMarkupContent(32, "<div class=\"text-muted\">Свободно / Заблокировано</div>");
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "sum");
            builder.AddContent(35, MoneyHtml.Html(Account.Free, MoneyFormatVariants.Pay, false));
            builder.AddContent(36, " / ");
            builder.AddContent(37, MoneyHtml.Html(Account.Blocked, MoneyFormatVariants.Pay, false));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(40, "li");
            builder.AddAttribute(41, "class", "list-group-item d-flex justify-content-between lh-condensed");
            builder.AddMarkupContent(42, "<div class=\"text-muted\">Баланс в платежке</div>");
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "sum");
            // The balance read from the payment system is optional. When it has not been read, the
            // row keeps its caption with an empty sum; when it has, the bare decimal is wrapped in
            // Money with the account's currency.
            if (Account.ReadedValue.HasValue)
                builder.AddContent(45, MoneyHtml.Html(new Money(Account.ReadedValue.Value, Account.Currency), MoneyFormatVariants.Pay, true));
            builder.CloseElement();
            builder.CloseElement();

            line(builder, "Провайдер", Account.Provider);
            line(builder, "Использовался", XDateTime.View(Account.LastUsing, null));

            builder.OpenElement(50, "li");
            builder.AddAttribute(51, "class", "list-group-item d-flex justify-content-between lh-condensed");
            builder.AddMarkupContent(52, "<div class=\"text-muted\">Теги</div>");
            // Account.Tags goes to TagsList as it is, null included.
            builder.OpenComponent<TagsList>(53);
            builder.AddComponentParameter(54, "Tags", Account.Tags);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(60, "li");
            builder.AddAttribute(61, "class", "list-group-item d-flex justify-content-between align-items-center lh-condensed");
            builder.AddMarkupContent(62, "<div class=\"text-muted\">Учетная запись</div>");
            builder.OpenElement(63, "div");
            builder.AddContent(64, Account.Creds?.Name);
            builder.OpenElement(65, "button");
            builder.AddAttribute(66, "class", "btn btn-info ml-3");
            // Blazor drops a boolean attribute whose value is false, so the button is enabled only
            // when the account has access data.
            builder.AddAttribute(67, "disabled", Account.Creds == null);
            // Passing this as the receiver makes Blazor re-render this component once sendCreds
            // completes.
            builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, sendCreds));
            builder.AddMarkupContent(69, "Доступ");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Closes the list and then the card div, matching the two opens at the top; opens and
            // closes must stay balanced or the render tree is malformed.
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// One caption / value row of the card; the sequence numbers repeat per call, as for
        /// repeated elements.
        /// </summary>
        static void line(RenderTreeBuilder builder, string caption, string value)
        {
            builder.OpenElement(5, "li");
            builder.AddAttribute(6, "class", "list-group-item d-flex justify-content-between lh-condensed");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "text-muted");
            builder.AddContent(9, caption);
            builder.CloseElement();
            // The value cell uses 70 and 71 so its sequence numbers keep rising after the
            // caption's 5 to 9 within the same call.
            builder.OpenElement(70, "div");
            builder.AddContent(71, value);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
