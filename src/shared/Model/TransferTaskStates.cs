/*
 * Defines the task state numbers and ToText, which turns each state into the Russian label the
 * pages display. ToText is a single switch with one case per named member, each returning a fixed
 * string, so a new member needs its own case to get a label. The _ts and _TS members pair with a
 * base state and share its wording plus a timeout note.
 */
namespace shared
{
    /// <summary>
    /// States of a transfer task, in the order a task goes through them.
    /// </summary>
    public enum TransferTaskStates
    {
        /// <summary>
        /// Zero is the default of an unset State, so a new TransferTask reads as Unknown until a
        /// state is assigned.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Members after Unknown take consecutive values 1, 2, 3 and onward, so inserting a member
        /// in the middle renumbers every member after it.
        /// </summary>
        Draft,
        Created,
        Created_ts,
        Enqueued,
        Pending,
        Preprocessing,
        InReserve,
        InReserve_ts,
        ConfirmReServ,
        ConfirmReServ_ts,
        WaitConv,
        WaitConv_ts,
        lockedForSender,
        InProcess,
        InProcess_ts,
        InProcess_DR,
        InProcessInput,
        Completed,
        FinishedPositive,
        FinishedPositive_TS,
        FinishedIndifferent,
        FinishedIndifferent_TS,
        CancelRequest,
        CanceledBefore,
        CanceledAfterFail,
        /// <summary>
        /// The last member, with value 26; a member added after it gets 27 and displays as "27"
        /// until a case is written for it.
        /// </summary>
        CanceledBySystem
    }

    /// <summary>Texts of task states as the pages show them; a number without a member shows as the number.</summary>
    public static class TransferTaskStatesExtender
    {
        /// <summary>
        /// An extension method, so callers write task.State.ToText(); named states return string
        /// literals without building new text.
        /// </summary>
        public static string ToText(this TransferTaskStates state)
        {
            switch (state)
            {
                case TransferTaskStates.Unknown:
                    return "Неизвестно";
                case TransferTaskStates.Draft:
                    return "Черновик";
                case TransferTaskStates.Created:
                    return "Создана";
                // Created_ts reads as Created with "(по таймауту)" appended, and the other timeout
                // variants follow the same pattern; InProcess_DR gets a different parenthesised
                // suffix instead.
                case TransferTaskStates.Created_ts:
                    return "Создана (по таймауту)";
                case TransferTaskStates.Enqueued:
                    return "В очереди";
                case TransferTaskStates.Pending:
                    return "Отложена";
                case TransferTaskStates.Preprocessing:
                    return "Подготовка";
                case TransferTaskStates.InReserve:
                    return "В резерве";
                case TransferTaskStates.InReserve_ts:
                    return "В резерве (по таймауту)";
                case TransferTaskStates.ConfirmReServ:
                    return "Подтверждение резерва";
                case TransferTaskStates.ConfirmReServ_ts:
                    return "Подтверждение резерва (по таймауту)";
                case TransferTaskStates.WaitConv:
                    return "Ожидает конвертации";
                case TransferTaskStates.WaitConv_ts:
                    return "Ожидает конвертации (по таймауту)";
                case TransferTaskStates.lockedForSender:
                    return "Заблокирована для отправки";
                case TransferTaskStates.InProcess:
                    return "Выполняется";
                case TransferTaskStates.InProcess_ts:
                    return "Выполняется (по таймауту)";
                case TransferTaskStates.InProcess_DR:
                    return "Выполняется (повтор)";
                case TransferTaskStates.InProcessInput:
                    return "Ожидает ввода";
                case TransferTaskStates.Completed:
                    return "Выполнена";
                case TransferTaskStates.FinishedPositive:
                    return "Завершена успешно";
                case TransferTaskStates.FinishedPositive_TS:
                    return "Завершена успешно (по таймауту)";
                case TransferTaskStates.FinishedIndifferent:
                    return "Завершена без результата";
                case TransferTaskStates.FinishedIndifferent_TS:
                    return "Завершена без результата (по таймауту)";
                case TransferTaskStates.CancelRequest:
                    return "Запрошена отмена";
                case TransferTaskStates.CanceledBefore:
                    return "Отменена до выполнения";
                case TransferTaskStates.CanceledAfterFail:
                    return "Отменена после ошибки";
                case TransferTaskStates.CanceledBySystem:
                    return "Отменена системой";
                default:
                    // Reached only by values with no named member; for example
                    // (TransferTaskStates)27 skips every case and returns "27".
                    return ((int)state).ToString();
            }
        }
    }
}
