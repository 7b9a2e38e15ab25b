/*
 * Wraps a transfer task state's text from TransferTaskStatesExtender.ToText in a span with a CSS
 * text-colour class chosen per state. Draft and the canceled states get danger, created, queued
 * and in-process states get primary, reserve, conversion and preprocessing states get warning, and
 * positive finishes get success.
 */
using Microsoft.AspNetCore.Components;
using shared;

namespace manager
{
    public static class XTaskState
    {
        public static MarkupString ToHtml(this TransferTaskStates state)
        {
            string format;
            switch (state)
            {
                case TransferTaskStates.Draft:
                case TransferTaskStates.CanceledBySystem:
                case TransferTaskStates.CanceledAfterFail:
                case TransferTaskStates.CanceledBefore:
                    format = "text-danger";
                    break;
                case TransferTaskStates.Created:
                case TransferTaskStates.Enqueued:
                case TransferTaskStates.Created_ts:
                case TransferTaskStates.InProcess:
                case TransferTaskStates.InProcess_ts:
                case TransferTaskStates.InProcess_DR:
                    format = "text-primary";
                    break;
                case TransferTaskStates.InReserve:
                case TransferTaskStates.InProcessInput:
                case TransferTaskStates.Preprocessing:
                case TransferTaskStates.WaitConv_ts:
                case TransferTaskStates.ConfirmReServ:
                case TransferTaskStates.ConfirmReServ_ts:
                case TransferTaskStates.WaitConv:
                case TransferTaskStates.InReserve_ts:
                    format = "text-warning";
                    break;
                case TransferTaskStates.FinishedPositive:
                case TransferTaskStates.FinishedPositive_TS:
                    format = "text-success";
                    break;
                case TransferTaskStates.FinishedIndifferent:
                case TransferTaskStates.Unknown:
                case TransferTaskStates.FinishedIndifferent_TS:
                case TransferTaskStates.CancelRequest:
                // Indifferent finishes, Unknown, CancelRequest and every unlisted state share the
                // dark class.
                default:
                    format = "text-dark";
                    break;
            }
            var txt = TransferTaskStatesExtender.ToText(state);
            return new MarkupString($"<span class=\"{format}\">{txt}</span>");
        }
    }
}
