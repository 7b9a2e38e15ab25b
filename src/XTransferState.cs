/*
 * Maps each transfer state to a CSS text-colour class and a fixed Russian label, returned as one
 * span.
 */
using Microsoft.AspNetCore.Components;
using shared;

namespace manager
{
    public static class XTransferState
    {
        public static MarkupString ToHtml(this TransferStates state)
        {
            string format="";
            // States missing from the switch keep their enum member name as text and an empty
            // class, giving a span with class="".
            string txt = state.ToString();
            switch (state)
            {
                // Unknown, cancellations, refunds and Error all use the danger class; only Payed
                // and PayedWithoutChecks use success.
                case TransferStates.Unknown:
                    format = "text-danger";
                    txt = "Неизвестно";
                    break;
                case TransferStates.Draft:
                    format = "text-warning";
                    txt = "Черновик";
                    break;
                case TransferStates.Registered:
                    format = "text-primary";
                    txt = "Зарегистрирована";
                    break;
                case TransferStates.CanceledUponRequest:
                    format = "text-danger";
                    txt = "Отменена";
                    break;
                case TransferStates.Payed:
                    format = "text-success";
                    txt = "Подтверждена";
                    break;
                case TransferStates.CanceledDuringCheck:
                    format = "text-danger";
                    txt = "Ручная отмена";
                    break;
                case TransferStates.CanceledAfterPayment:
                    format = "text-danger";
                    txt = "Возвращена";
                    break;
                case TransferStates.Error:
                    format = "text-danger";
                    txt = "Ошибка";
                    break;
                case TransferStates.PayedWithoutChecks:
                    format = "text-success";
                    txt = "Ручное подтверждение";
                    break;
                case TransferStates.Forwarding:
                    format = "text-secondary";
                    txt = "Пересылка";
                    break;
                case TransferStates.ForwardingConfirmed:
                    format = "text-info";
                    txt = "Пересылка выполнена";
                    break;

            }
            return new MarkupString($"<span class=\"{format}\">{txt}</span>");
        }
    }
}
