/*
 * Defines the exchange states as an enum and turns each one into the label the pages display.
 * ToText is an extension method, so a state is shown with state.ToText(). It maps every named
 * member from Draft to NoActions to a fixed Russian label and gives the bare number for anything
 * else. The enum and the switch are kept in step by hand, so a member added to the enum without a
 * matching case shows as its number rather than as text.
 */
namespace shared
{
    /// <summary>
    /// States of an exchange, in the order an exchange goes through them. Any (zero) is "all
    /// states" in the state filter and never an exchange's own state.
    /// </summary>
    public enum ExchangeStates
    {
        /// <summary>
        /// Any has no case in ToText, so a state of zero shows as "0". An ExchangeStates field that
        /// was never assigned holds zero, which reads as Any.
        /// </summary>
        Any = 0,
        /// <summary>
        /// The members after Any have no explicit numbers, so each is one more than the member
        /// before it: Draft is 1, Created 2 and CreateCommand 3. Adding, removing or moving a
        /// member renumbers every member after it, which changes the meaning of any stored or
        /// transmitted number. A new member added after NoActions leaves the existing numbers
        /// unchanged.
        /// </summary>
        Draft,
        Created,
        CreateCommand,
        CalculationExpectation,
        Calculation,
        ExchangeSystemCalculation,
        CalculationWhileTimeout,
        FirstDateExchange,
        BotConfiguration,
        CheckReserveFailed,
        ReservationNotCreated,
        CreateMoneyReserve,
        CreatePaySystemRequest,
        PaySystemRequestCreated,
        RequestPaySystemChecked,
        RequestChanged,
        RequestFailure,
        ResponseFailure,
        PaySystemNotConfigured,
        AuthenticationRequired,
        AuthenticationSuccess,
        AuthPhoto,
        WalletNotApproved,
        SenderWalletNotApproved,
        WalletSumLowApproved,
        RiskControlFailure,
        /// <summary>
        /// RiskControlFailure_DR is 27, directly after RiskControlFailure at 26. Each _DR member
        /// follows its plain member, and each has its own case and label in ToText.
        /// </summary>
        RiskControlFailure_DR,
        Confirmation,
        Confirmation_DR,
        WaitingCustomerPay,
        PayPointsExpectation,
        PaymentExpectation,
        /// <summary>
        /// Counting on from Draft, Payment is 33 and Payment_DR is 34.
        /// </summary>
        Payment,
        Payment_DR,
        PayBillSuccess,
        PayError,
        InsufficientMoney,
        WaitingForAdditionalPayment,
        ProcessingExpectation,
        ProcessingWithTimeoutRequest,
        Recheck,
        WithdrawStart,
        WithdrawInput,
        ExchangeSystemWithdraw,
        WithdrawError,
        WithdrawError_DR,
        WithdrawErrorLowReserves,
        WithdrawErrorLowReserves_DR,
        WithdrawUnknownStatus,
        PayoutFailed,
        WithdrawFinish,
        Finally,
        WithdrawFinish_Cancel,
        PayFinish_Cancel,
        CancelFinish_ts,
        WaitingCompensation,
        Manual,
        Stopped,
        Blocked,
        DataErrorExchange,
        ExchangeControlError,
        SystemError,
        Failed,
        AbortedByUser,
        AbortedBySystem,
        HistoryExpectation,
        /// <summary>
        /// NoActions is the last member and has the highest number, 67. Any higher number names no
        /// member, and ToText shows it as the bare number.
        /// </summary>
        NoActions
    }

    /// <summary>Texts of exchange states as the pages show them; a number without a member shows as the number.</summary>
    public static class XExchangeStates
    {
        /// <summary>
        /// Because this is an extension method, state.ToText() and XExchangeStates.ToText(state)
        /// are the same call. It never returns null and never throws, because every path either
        /// returns a literal label or formats the number.
        /// </summary>
        public static string ToText(this ExchangeStates state)
        {
            // Each of the 67 members from Draft to NoActions has its own case with a fixed label,
            // so only Any and values that no member carries reach default. The labels are literals
            // written into the code, not looked up in resources.
            switch (state)
            {
                // The cases follow the enum's order member by member, so the two lists can be
                // compared side by side when a member is added.
                case ExchangeStates.Draft:
                    return "Черновик";
                case ExchangeStates.Created:
                    return "Создан";
                case ExchangeStates.CreateCommand:
                    return "Команда создания";
                case ExchangeStates.CalculationExpectation:
                    return "Ожидает расчета";
                case ExchangeStates.Calculation:
                    return "Расчет";
                case ExchangeStates.ExchangeSystemCalculation:
                    return "Расчет в платежной системе";
                case ExchangeStates.CalculationWhileTimeout:
                    return "Расчет по таймауту";
                case ExchangeStates.FirstDateExchange:
                    return "Первый обмен клиента";
                case ExchangeStates.BotConfiguration:
                    return "Настройка робота";
                case ExchangeStates.CheckReserveFailed:
                    return "Не хватает резерва";
                case ExchangeStates.ReservationNotCreated:
                    return "Резерв не создан";
                case ExchangeStates.CreateMoneyReserve:
                    return "Резервирование суммы";
                case ExchangeStates.CreatePaySystemRequest:
                    return "Создание запроса в платежную систему";
                case ExchangeStates.PaySystemRequestCreated:
                    return "Запрос в платежную систему создан";
                case ExchangeStates.RequestPaySystemChecked:
                    return "Запрос проверен платежной системой";
                case ExchangeStates.RequestChanged:
                    return "Запрос изменен";
                case ExchangeStates.RequestFailure:
                    return "Ошибка запроса";
                case ExchangeStates.ResponseFailure:
                    return "Ошибка ответа";
                case ExchangeStates.PaySystemNotConfigured:
                    return "Платежная система не настроена";
                case ExchangeStates.AuthenticationRequired:
                    return "Требуется верификация";
                case ExchangeStates.AuthenticationSuccess:
                    return "Верификация пройдена";
                case ExchangeStates.AuthPhoto:
                    return "Проверка фото карты";
                case ExchangeStates.WalletNotApproved:
                    return "Кошелек не подтвержден";
                case ExchangeStates.SenderWalletNotApproved:
                    return "Кошелек отправителя не подтвержден";
                case ExchangeStates.WalletSumLowApproved:
                    return "Кошелек подтвержден на малую сумму";
                case ExchangeStates.RiskControlFailure:
                    return "Отказ риск-контроля";
                case ExchangeStates.RiskControlFailure_DR:
                    return "Отказ риск-контроля (повтор)";
                case ExchangeStates.Confirmation:
                    return "Подтверждение";
                case ExchangeStates.Confirmation_DR:
                    return "Подтверждение (повтор)";
                case ExchangeStates.WaitingCustomerPay:
                    return "Ожидает оплаты клиентом";
                case ExchangeStates.PayPointsExpectation:
                    return "Ожидает реквизитов оплаты";
                case ExchangeStates.PaymentExpectation:
                    return "Ожидает поступления";
                case ExchangeStates.Payment:
                    return "Оплата";
                case ExchangeStates.Payment_DR:
                    return "Оплата (повтор)";
                case ExchangeStates.PayBillSuccess:
                    return "Счет оплачен";
                case ExchangeStates.PayError:
                    return "Ошибка оплаты";
                case ExchangeStates.InsufficientMoney:
                    return "Недостаточно средств";
                case ExchangeStates.WaitingForAdditionalPayment:
                    return "Ожидает доплаты";
                case ExchangeStates.ProcessingExpectation:
                    return "Ожидает обработки";
                case ExchangeStates.ProcessingWithTimeoutRequest:
                    return "Обработка с запросом по таймауту";
                case ExchangeStates.Recheck:
                    return "Повторная проверка";
                case ExchangeStates.WithdrawStart:
                    return "Начало выплаты";
                case ExchangeStates.WithdrawInput:
                    return "Ввод выплаты";
                case ExchangeStates.ExchangeSystemWithdraw:
                    return "Выплата платежной системой";
                case ExchangeStates.WithdrawError:
                    return "Ошибка выплаты";
                case ExchangeStates.WithdrawError_DR:
                    return "Ошибка выплаты (повтор)";
                case ExchangeStates.WithdrawErrorLowReserves:
                    return "Ошибка выплаты: мало резерва";
                case ExchangeStates.WithdrawErrorLowReserves_DR:
                    return "Ошибка выплаты: мало резерва (повтор)";
                case ExchangeStates.WithdrawUnknownStatus:
                    return "Выплата в неизвестном статусе";
                case ExchangeStates.PayoutFailed:
                    return "Выплата не прошла";
                case ExchangeStates.WithdrawFinish:
                    return "Выплачено";
                case ExchangeStates.Finally:
                    return "Завершен";
                case ExchangeStates.WithdrawFinish_Cancel:
                    return "Выплата отменена";
                case ExchangeStates.PayFinish_Cancel:
                    return "Оплата отменена";
                case ExchangeStates.CancelFinish_ts:
                    return "Отменен";
                case ExchangeStates.WaitingCompensation:
                    return "Ожидает компенсации";
                case ExchangeStates.Manual:
                    return "Ручное управление";
                case ExchangeStates.Stopped:
                    return "Остановлен";
                case ExchangeStates.Blocked:
                    return "Заблокирован";
                case ExchangeStates.DataErrorExchange:
                    return "Ошибка данных обмена";
                case ExchangeStates.ExchangeControlError:
                    return "Ошибка контроля обмена";
                case ExchangeStates.SystemError:
                    return "Системная ошибка";
                case ExchangeStates.Failed:
                    return "Не выполнен";
                case ExchangeStates.AbortedByUser:
                    return "Отменен клиентом";
                case ExchangeStates.AbortedBySystem:
                    return "Отменен системой";
                case ExchangeStates.HistoryExpectation:
                    return "Ожидает истории";
                case ExchangeStates.NoActions:
                    return "Нет действий";
                // This branch is reached by Any (zero) and by any number that no member carries,
                // for example a value cast from the int 68.
                default:
                    // The cast to int gives the raw number: (ExchangeStates)0 gives "0" and
                    // (ExchangeStates)68 gives "68". Calling ToString on the enum value directly
                    // would also give digits for 68, but for zero it would give "Any".
                    return ((int)state).ToString();
            }
        }
    }
}
