/*
 * Wraps an exchange state's display text in a span whose CSS text-colour class depends on the
 * state. Drafts and calculation or waiting steps get secondary, confirmations get info, payment
 * and withdrawal progress get primary, errors and cancellations get danger, Finally and
 * WithdrawFinish get success, and anything else gets dark.
 */
using Microsoft.AspNetCore.Components;
using shared;

namespace manager
{
    public static class XExchangeState
    {
        public static MarkupString Html(this ExchangeStates state)
        {
            string format;
            switch (state)
            {
                case ExchangeStates.Draft:
                case ExchangeStates.CalculationExpectation:
                case ExchangeStates.Calculation:
                case ExchangeStates.ExchangeSystemCalculation:
                case ExchangeStates.PayPointsExpectation:
                case ExchangeStates.CalculationWhileTimeout:
                case ExchangeStates.ProcessingWithTimeoutRequest:
                case ExchangeStates.WithdrawStart:
                    format = "text-secondary";
                    break;
                case ExchangeStates.Confirmation:
                case ExchangeStates.Confirmation_DR:
                    format = "text-info";
                    break;
                case ExchangeStates.Payment:
                case ExchangeStates.PaymentExpectation:
                case ExchangeStates.WithdrawInput:
                case ExchangeStates.ExchangeSystemWithdraw:
                case ExchangeStates.ProcessingExpectation:
                case ExchangeStates.Payment_DR:
                    format = "text-primary";
                    break;
                case ExchangeStates.RiskControlFailure:
                case ExchangeStates.WithdrawError:
                case ExchangeStates.WithdrawErrorLowReserves:
                case ExchangeStates.PayError:
                case ExchangeStates.WithdrawUnknownStatus:
                case ExchangeStates.WithdrawFinish_Cancel:
                case ExchangeStates.PayFinish_Cancel:
                case ExchangeStates.CancelFinish_ts:
                case ExchangeStates.RiskControlFailure_DR:
                case ExchangeStates.WithdrawError_DR:
                case ExchangeStates.WithdrawErrorLowReserves_DR:
                    format = "text-danger";
                    break;
                case ExchangeStates.Finally:
                case ExchangeStates.WithdrawFinish:
                    format = "text-success";
                    break;
                case ExchangeStates.HistoryExpectation:
                case ExchangeStates.NoActions:
                // Any state not named above, including values added to the enum later, falls into
                // this dark class.
                default:
                    format = "text-dark";
                    break;
            }

            // The label text comes from XExchangeStates.ToText, so this method decides only the
            // colour class.
            var txt = XExchangeStates.ToText(state);
            return new MarkupString($"<span class='{format}'>{txt}</span>");
        }
    }
}
