/*
 * Shows an editable copy of one currency's settings next to its saved values, and sends the copy
 * to the repository on save. The parent passes a `LastCurrency` that holds the saved currency and
 * its reserve state. The setter deep-copies that currency into `Currency`, which every input
 * writes into, while `LastCurrency.Currency` fills the right-hand column. `BuildRenderTree` builds
 * the page by hand from small `RenderFragment` helpers (`row`, `prepend`, `numberInput`,
 * `limitCell`, `checkBox`, `money`, `value`, `markup`), and each helper numbers its own frames
 * from zero. The save button sends the copy through `repository.CurrencySet`: a zero code replaces
 * the copy with the returned currency and calls `OnChange`, and any other result stays in `answer`
 * for `ErrorResultMessage`.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using shared;
using shared.client;
using templates;

namespace manager.client.Shared
{
    public class CurrencyEdit : ComponentBase
    {
        /// <summary>
        /// Backing field for `LastCurrency`, null until the parent supplies a value; it is read by
        /// the render code and by `money`.
        /// </summary>
        private CurInfo lastCurrency;

        /// <summary>
        /// Blazor fills injected properties before it assigns parameters, so the `LastCurrency`
        /// setter can already use this for the serialize/deserialize deep copy; `save` also uses
        /// it.
        /// </summary>
        [Inject] IManagerRepository repository { get; set; } = null!;
        /// <summary>
        /// Runs each time the parent passes parameters, so it can fire many times during the
        /// component's life and must stay cheap and idempotent.
        /// </summary>
        [Parameter] public CurInfo LastCurrency {
            get => lastCurrency;
            set { 
                // The edited copy is taken only from the first non-null value, as a copy so edits
                // never touch the parent's saved object. Later parameter updates from the parent
                // refresh the saved values and the reserve state but never overwrite unsaved edits.
                if (Currency == null && value != null)
                    Currency = repository.Deserialize<Currency>(repository.Serialize(value.Currency));
                // The newest saved object is always kept, even when it is null, so the saved
                // column and the money formatting follow what the parent last passed.
                lastCurrency = value;
                
                // A null value leaves `reserveState` at its previous setting rather than resetting
                // it.
                if (lastCurrency != null)
                    reserveState = lastCurrency.ReserveState;
            }
        }

        /// <summary>
        /// Selects the text colour of the four reserve labels in `BuildRenderTree`; it starts at
        /// the enum's default value until a non-null `LastCurrency` arrives.
        /// </summary>
        ReserveState reserveState { get; set; }

        [Parameter] public Action? OnCancel { get; set; }
        [Parameter] public Action? OnChange { get; set; }

        /// <summary>
        /// The working copy that every input binds to; it is null until the first non-null
        /// `LastCurrency`, and a successful save replaces it.
        /// </summary>
        Currency Currency { get; set; }

        /// <summary>
        /// Result of the last save attempt; it is null before any save and is cleared at the start
        /// of each new save.
        /// </summary>
        Result<Currency> answer { get; set; }

        /// <summary>
        /// Step for money inputs, 10 to the power of minus `PayRoundDecimal`: 2 gives 0.01 and 0
        /// gives 1. It is boxed as object because `numberInput` takes the step as an untyped
        /// attribute value.
        /// </summary>
        object payStep => Math.Pow(10d, -Currency.PayRoundDecimal);

        /// <summary>
        /// Frame sequence numbers are fixed literals so Blazor's diff can match frames between
        /// renders; they must stay unique and constant in this method, including the ones inside
        /// the conditional block.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Emitted before the loading check so it is present in both states; it removes the
            // border of inputs inside the `p-0` cells that `limitCell` produces.
            builder.AddMarkupContent(0, "<style>\n    table.account-limits .p-0 input {\n        border: 0px none;\n    }\n</style>");

            // Shows the loading placeholder until both the working copy and the saved object
            // exist; a later null `LastCurrency` brings the placeholder back even though
            // `Currency` keeps its edits.
            if (Currency == null || LastCurrency == null)
            {
                builder.OpenComponent<Loading>(1);
                builder.CloseComponent();
                return;
            }

            // Saved version used only for the read-only right-hand column, so the user can compare
            // each edited field with its stored value.
            var last = LastCurrency.Currency;

            // Currency activity
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "input-group mb-3");
            builder.AddMarkupContent(4, "<div class=\"input-group-prepend\"><span class=\"input-group-text\">Активность валюты</span></div>");
            // The id strings must be unique on the page, because each label targets its checkbox
            // through `for`.
            builder.AddContent(5, checkBox("customCheck1", "custom-control custom-checkbox form-control", "custom-control-input", "Приём",
                Currency.InActive, v => Currency.InActive = v));
            builder.AddContent(6, checkBox("customCheck2", "custom-control custom-checkbox form-control", "custom-control-input pl-3", "Отправка",
                Currency.OutActive, v => Currency.OutActive = v));
            builder.CloseElement();

            // Amount limits
            builder.OpenElement(7, "table");
            builder.AddAttribute(8, "class", "table table-bordered account-limits");
            builder.AddMarkupContent(9, "<thead><tr><th colspan=\"2\">Ограничения сумм</th><th class=\"text-right\">Получение</th><th class=\"text-right\">Отправка</th></tr></thead>");
            builder.OpenElement(10, "tbody");

            builder.OpenElement(11, "tr");
            builder.AddMarkupContent(12, "<td rowspan=\"2\">Весь обмен</td>");
            builder.AddMarkupContent(13, "<td>Min</td>");
            builder.AddContent(14, limitCell("Минимальный прием", Currency.MinSumTransfer, v => Currency.MinSumTransfer = v));
            builder.AddContent(15, limitCell("Минимальная отправка", Currency.MinSumTransferOut, v => Currency.MinSumTransferOut = v));
            builder.CloseElement();

            builder.OpenElement(16, "tr");
            builder.AddMarkupContent(17, "<td>Max</td>");
            builder.AddContent(18, limitCell("Максимальный прием за обмен", Currency.MaxExchangeSum, v => Currency.MaxExchangeSum = v));
            builder.AddContent(19, limitCell("Максимальная отправка за обмен", Currency.MaxExchangeSumOut, v => Currency.MaxExchangeSumOut = v));
            builder.CloseElement();

            builder.OpenElement(20, "tr");
            builder.AddMarkupContent(21, "<td rowspan=\"2\">Одна операция</td>");
            builder.AddMarkupContent(22, "<td>Min</td>");
            builder.AddContent(23, limitCell("Минимальный прием за одну операцию", Currency.MinOneTransferSum, v => Currency.MinOneTransferSum = v));
            builder.AddContent(24, limitCell("Минимальная отправка за одну операцию", Currency.MinOneTransferSumOut, v => Currency.MinOneTransferSumOut = v));
            builder.CloseElement();

            builder.OpenElement(25, "tr");
            builder.AddMarkupContent(26, "<td>Max</td>");
            builder.AddContent(27, limitCell("Максимальный прием за одну операцию", Currency.MaxOneTransferSum, v => Currency.MaxOneTransferSum = v));
            builder.AddContent(28, limitCell("Максимальная отправка за одну операцию", Currency.MaxOneTransferSumOut, v => Currency.MaxOneTransferSumOut = v));
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // Reserve levels
            builder.AddContent(29, row(
                prepend("Меньше этой суммы валюта закрывается на отправку",
                    reserveState == ReserveState.BelowMin ? "text-danger" : reserveState == ReserveState.Low ? "text-warning" : "",
                    "Минимальный резерв"),
                numberInput(Currency.MinBalance, v => Currency.MinBalance = v, "Укажите сумму", "Минимальный резерв", payStep),
                money(last.MinBalance)));

            // The first reserve row's label turns red for `BelowMin` and amber for `Low`; this row
            // turns green for `Normal`, the next amber for `High`, and the last red for `Over`, so
            // at most one label is coloured at a time.
            builder.AddContent(30, row(
                prepend("При автоматической регулировке курсов, система будет пытаться держать резерв на этом уровне",
                    reserveState == ReserveState.Normal ? "text-success" : "",
                    "Достаточный резерв"),
                numberInput(Currency.TargetBalance, v => Currency.TargetBalance = v, "Укажите сумму", "Достаточный резерв", payStep),
                money(last.TargetBalance)));

            builder.AddContent(31, row(
                prepend("При автоматической регулировке курсов, система будет пытаться снизить резерв ниже этого уровня",
                    reserveState == ReserveState.High ? "text-warning" : "",
                    "Избыточный резерв"),
                numberInput(Currency.MaxBalance, v => Currency.MaxBalance = v, "Укажите сумму", "Избыточный резерв", payStep),
                money(last.MaxBalance)));

            builder.AddContent(32, row(
                prepend("Больше этой суммы валюта закрывается на приём",
                    reserveState == ReserveState.Over ? "text-danger" : "",
                    "Максимальный резерв"),
                numberInput(Currency.OverBalance, v => Currency.OverBalance = v, "Укажите сумму", "Максимальный резерв", payStep),
                money(last.OverBalance)));

            // The saved value is cast explicitly because `money` accepts only a decimal.
            builder.AddContent(33, row(
                markup("<div class=\"input-group-prepend col-sm\" title=\"Конкуренты с резервом меньше этой суммы, не учитываются при расчетах позиции в агрегаторах\"><span class=\"input-group-text col-sm\">Резерв учета конкурентов</span></div>"),
                numberInput(Currency.ConcurentBalance, v => Currency.ConcurentBalance = v, "Укажите сумму", "Резерв учета конкурентов", payStep),
                money((decimal)last.ConcurentBalance)));

            // Other settings
            builder.AddContent(34, row(
                markup("<div class=\"input-group-prepend col-sm\" title=\"Порядок в списке валют для клиента\"><span class=\"input-group-text col-sm\">Порядок сортировки</span></div>"),
                numberInput(Currency.SortOrder, v => Currency.SortOrder = v, "Порядок сортировки", "Порядок сортировки", "1"),
                value(last.SortOrder)));

            // No step is passed, so the browser uses the HTML default step of 1 for this input.
            builder.AddContent(35, row(
                markup("<div class=\"input-group-prepend col-sm\" title=\"Сдвиг прибыльности на приём\"><span class=\"input-group-text col-sm text80\"><a href=\"https://docs.example/profit-shift-receive\" target=\"_blank\">Сдвиг прибыльности на приём</a></span></div>"),
                numberInput(Currency.ShiftProfitReceive, v => Currency.ShiftProfitReceive = v, "Сдвиг в процентах", "Сдвиг в процентах"),
                value(last.ShiftProfitReceive)));

            // A nested fragment numbers its frames from 0 on its own; the checkbox and the factor
            // input share the middle slot of the row, and the null append leaves the row without a
            // saved-value column.
            RenderFragment autoFee = b =>
            {
                b.AddContent(0, checkBox("autoFeeCalc", "custom-control custom-checkbox form-control col-sm pl-4", "custom-control-input", "Активен",
                    Currency.AvgFeeAutoCalculating, v => Currency.AvgFeeAutoCalculating = v));
                b.AddContent(1, numberInput(Currency.AvgFeeAutoCalcFactor, v => Currency.AvgFeeAutoCalcFactor = v, "Множитель суммы комиссии", "Множитель суммы комиссии"));
            };
            builder.AddContent(36, row(
                markup("<div class=\"input-group-prepend col-sm\" title=\"Автомат расчета среднего процента комиссии\"><span class=\"input-group-text col-sm text80\"><a href=\"https://docs.example/avg-fee-auto\" target=\"_blank\">\n                Автомат средней комиссии\n                </a></span></div>"),
                autoFee,
                null));

            // Commission fields step by 0.01 regardless of the currency's pay rounding.
            builder.AddContent(37, row(
                markup("<div class=\"input-group-prepend col-sm\" title=\"Расчетный средний процент входящей комиссии\"><span class=\"input-group-text col-sm\">\n                Входящая комиссия\n            </span></div>"),
                numberInput(Currency.AvgInpayCommission, v => Currency.AvgInpayCommission = v, "Входящая комиссия", "Входящая комиссия", "0.01"),
                value(last.AvgInpayCommission)));

            builder.AddContent(38, row(
                markup("<div class=\"input-group-prepend col-sm\" title=\"Расчетный средний процент комиссии\"><span class=\"input-group-text col-sm\">Средняя комиссия</span></div>"),
                numberInput(Currency.AvgCommission, v => Currency.AvgCommission = v, "Средняя комиссия", "Средняя комиссия", "0.01"),
                value(last.AvgCommission)));

            builder.AddContent(39, row(
                markup("<div class=\"input-group-prepend col-sm\" title=\"Сдвиг прибыльности на отдачу\"><span class=\"input-group-text col-sm text80\">Сдвиг прибыльности на отдачу</span></div>"),
                numberInput(Currency.ShiftProfitSend, v => Currency.ShiftProfitSend = v, "Сдвиг в процентах", "Сдвиг в процентах"),
                value(last.ShiftProfitSend)));

            builder.AddContent(40, row(
                markup("<div class=\"input-group-prepend col-sm\" title=\"Сумма платежа авторизации счета\"><span class=\"input-group-text col-sm\">Сумма авторизации</span></div>"),
                numberInput(Currency.AccountAuthSum, v => Currency.AccountAuthSum = v, "Сумма авторизации", "Сумма авторизации"),
                value(last.AccountAuthSum)));

            builder.AddContent(41, row(
                markup("<div class=\"input-group-prepend col-sm\" title=\"Период расчета среднего курса для оценки валюты в секундах\"><span class=\"input-group-text col-sm text80\">Период расчета стоимости</span></div>"),
                numberInput(Currency.AvgDeep, v => Currency.AvgDeep = v, "Период в секундах", "Период в секундах"),
                value(last.AvgDeep)));

            builder.AddContent(42, row(
                markup("<div class=\"input-group-prepend col-sm\" title=\"Используется для учета комиссии\"><span class=\"input-group-text col-sm text80\">Сдвиг покупки в расчете стоимости</span></div>"),
                numberInput(Currency.ShiftBuyPrice, v => Currency.ShiftBuyPrice = v, "Сдвиг в процентах", "Сдвиг в процентах"),
                value(last.ShiftBuyPrice)));

            builder.AddContent(43, row(
                markup("<div class=\"input-group-prepend col-sm\" title><span class=\"input-group-text col-sm text80\">Базовое значение для клиента</span></div>"),
                numberInput(Currency.ClientBase, v => Currency.ClientBase = v, "Базовое значение", "Базовое значение"),
                value(last.ClientBase)));

            // With no placeholder or label, `numberInput` leaves out those attributes.
            builder.AddContent(44, row(
                markup("<div class=\"input-group-prepend col-sm\" title><span title=\"Порядок округления для оценки резерва\" class=\"input-group-text col-sm text80\">Округление оценки резерва</span></div>"),
                numberInput(Currency.RatingRound, v => Currency.RatingRound = v),
                value(last.RatingRound)));

            builder.AddContent(45, row(
                markup("<div class=\"input-group-prepend col-sm\" title><span class=\"input-group-text col-sm text80\">Коррекция резерва для клиента</span></div>"),
                numberInput(Currency.ReserveCorrection, v => Currency.ReserveCorrection = v, "Прибавится к резерву", "Прибавится к резерву"),
                value(last.ReserveCorrection)));

            // Automatic drain / top-up
            if (!Currency.BaseCurrencyID.HasValue)
            {
                // Rendered only for currencies without a `BaseCurrencyID`; for the others the row
                // is absent, but the copy keeps and sends its existing toggle values.
                RenderFragment autoToggle = b =>
                {
                    b.AddContent(0, checkBox("customCheck3", "custom-control custom-checkbox form-control col-sm pl-4", "custom-control-input", "Активен",
                        Currency.DirectAutoToggle, v => Currency.DirectAutoToggle = v));
                    b.OpenElement(1, "select");
                    b.AddAttribute(2, "class", "form-control col-sm pl-4");
                    b.AddAttribute(3, "value", BindConverter.FormatValue(Currency.DirectAutoToggleType));
                    // The binder turns the chosen option's value string back into
                    // `DirectAutoToggleTypes` and writes it into the copy; the last argument is
                    // the current value the binder starts from.
                    b.AddAttribute(4, "onchange", EventCallback.Factory.CreateBinder<DirectAutoToggleTypes>(this, v => Currency.DirectAutoToggleType = v, Currency.DirectAutoToggleType));
                    // Marks `value` as an attribute the browser changes itself, so Blazor's stored
                    // attribute stays in step with what the user picked.
                    b.SetUpdatesAttributeName("value");
                    b.OpenElement(5, "option");
                    b.AddAttribute(6, "value", DirectAutoToggleTypes.ByReserve);
                    b.AddContent(7, "По резерву");
                    b.CloseElement();
                    b.OpenElement(8, "option");
                    b.AddAttribute(9, "value", DirectAutoToggleTypes.ReserveToCross);
                    b.AddContent(10, "Резерв >> кроссы");
                    b.CloseElement();
                    b.OpenElement(11, "option");
                    b.AddAttribute(12, "value", DirectAutoToggleTypes.CrossToReserve);
                    b.AddContent(13, "Кроссы >> резерв");
                    b.CloseElement();
                    b.CloseElement();
                };
                builder.AddContent(46, row(
                    markup("<div class=\"input-group-prepend col-sm\"><span class=\"input-group-text col-sm\">Автомат слива / набора</span></div>"),
                    autoToggle,
                    null));
            }

            // Buttons
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "text-right mb-3");
            builder.OpenElement(49, "button");
            builder.AddAttribute(50, "class", "btn btn-outline-secondary");
            // Callbacks created with `this` as receiver make the component re-render after the
            // handler finishes, including after the awaited save completes.
            builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, cancel));
            builder.AddContent(52, "В список");
            builder.CloseElement();
            builder.OpenElement(53, "button");
            builder.AddAttribute(54, "class", "btn btn-primary");
            builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, save));
            builder.AddContent(56, "Сохранить");
            builder.CloseElement();
            builder.CloseElement();

            // Gets the last save result, or null before any save.
            builder.OpenComponent<ErrorResultMessage>(57);
            builder.AddComponentParameter(58, "Response", (Result)answer);
            builder.AddComponentParameter(59, "Css", "mb-3");
            builder.CloseComponent();
        }

        /// <summary>
        /// Inserts the HTML unencoded; only the constant strings above are passed here.
        /// </summary>
        RenderFragment markup(string html) => b => b.AddMarkupContent(0, html);

        /// <summary>
        /// Renders the object through its string form as encoded text.
        /// </summary>
        RenderFragment value(object value) => b => b.AddContent(0, value);

        /// <summary>
        /// Always formats with the saved currency's ID and settings, not the edited copy, so
        /// `LastCurrency` must be non-null; `BuildRenderTree` ensures this before any row is built.
        /// </summary>
        RenderFragment money(decimal sum) => b =>
            b.AddContent(0, MoneyHtml.Html(new Money(sum, LastCurrency.Currency.ID, LastCurrency.Currency), MoneyFormatVariants.Pay, true));

        /// <summary>
        /// Label cell of a row; `css` adds the reserve colour class and may be empty, and `title`
        /// becomes the hover text.
        /// </summary>
        RenderFragment prepend(string title, string css, string text) => b =>
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "input-group-prepend col-sm");
            b.AddAttribute(2, "title", title);
            b.OpenElement(3, "span");
            b.AddAttribute(4, "class", "input-group-text col-sm " + css);
            b.AddContent(5, text);
            b.CloseElement();
            b.CloseElement();
        };

        /// <summary>
        /// Builds one input-group line from a label fragment, an input fragment and an optional
        /// saved-value fragment; a null append leaves out the whole right-hand cell.
        /// </summary>
        RenderFragment row(RenderFragment prepend, RenderFragment input, RenderFragment? append) => b =>
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "input-group mb-3 no-gutters");
            b.AddContent(2, prepend);
            b.AddContent(3, input);
            if (append != null)
            {
                b.OpenElement(4, "div");
                b.AddAttribute(5, "class", "input-group-append col-sm");
                b.OpenElement(6, "span");
                b.AddAttribute(7, "class", "input-group-text col-sm justify-content-end");
                b.AddContent(8, append);
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();
        };

        /// <summary>
        /// Wraps a money input in a padding-free table cell, with its step tied to the currency's
        /// pay rounding.
        /// </summary>
        RenderFragment limitCell(string ariaLabel, decimal value, Action<decimal> setter) => b =>
        {
            b.OpenElement(0, "td");
            b.AddAttribute(1, "class", "p-0");
            b.AddContent(2, numberInput(value, setter, "Укажите сумму", ariaLabel, payStep));
            b.CloseElement();
        };

        /// <summary>
        /// Formats and parses with the invariant culture, so the value uses a dot as decimal
        /// separator whatever the client culture, which is what an HTML number input expects.
        /// Optional attributes are left out when null, while their sequence numbers stay fixed.
        /// </summary>
        RenderFragment numberInput<T>(T value, Action<T> setter, string? placeholder = null, string? ariaLabel = null, object? step = null) => b =>
        {
            b.OpenElement(0, "input");
            b.AddAttribute(1, "type", "number");
            b.AddAttribute(2, "class", "form-control col-sm text-right");
            if (placeholder != null)
                b.AddAttribute(3, "placeholder", placeholder);
            if (ariaLabel != null)
                b.AddAttribute(4, "aria-label", ariaLabel);
            if (step != null)
                b.AddAttribute(5, "step", step);
            b.AddAttribute(6, "value", BindConverter.FormatValue(value, CultureInfo.InvariantCulture));
            // The binder parses the input's string on change and passes the result to `setter`,
            // which writes the field of the working copy.
            b.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder<T>(this, setter, value, CultureInfo.InvariantCulture));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
        };

        /// <summary>
        /// Custom checkbox plus label; `checked` is bound two-way in the same way as the number
        /// inputs.
        /// </summary>
        RenderFragment checkBox(string id, string divCss, string inputCss, string label, bool value, Action<bool> setter) => b =>
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", divCss);
            b.OpenElement(2, "input");
            b.AddAttribute(3, "type", "checkbox");
            b.AddAttribute(4, "class", inputCss);
            b.AddAttribute(5, "id", id);
            b.AddAttribute(6, "checked", BindConverter.FormatValue(value));
            b.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
            b.SetUpdatesAttributeName("checked");
            b.CloseElement();
            b.OpenElement(8, "label");
            b.AddAttribute(9, "class", "custom-control-label ml-2");
            b.AddAttribute(10, "for", id);
            b.AddContent(11, label);
            b.CloseElement();
            b.CloseElement();
        };

        /// <summary>
        /// Only notifies the parent; the unsaved edits in `Currency` stay as they are.
        /// </summary>
        void cancel()
        {
            OnCancel?.Invoke();
        }

        /// <summary>
        /// Sends the working copy and reports the outcome through `answer`; the callback's receiver
        /// re-renders the component when the task ends.
        /// </summary>
        async Task save()
        {
            try
            {
                // Clears the previous message; because the handler is async, the component
                // re-renders at the first await and the old error disappears while the request
                // runs.
                answer = null;
                // The related objects are dropped from the copy, so the request carries no nested
                // pay-system or base-currency data; `BaseCurrencyID` is kept.
                Currency.PaySystem = null;
                Currency.BaseCurrency = null;

                answer = await repository.CurrencySet(Currency);

                // Code 0 means success. The copy is replaced with the returned currency so further
                // edits start from it, and the parent is told through `OnChange`. Any other code
                // is kept in `answer` and shown after the re-render.
                if (answer.Code == 0)
                {
                    Currency = answer.Value;
                    OnChange?.Invoke();                    
                    return;
                }
            }
            catch (Exception e)
            {
                // A thrown call becomes a result with code -1000 that carries the unsaved copy and
                // the exception text, so the same message component can show it.
                answer = new ()
                {
                    Code = -1000,
                    Value = Currency,
                    Description = "Exception " + e.Message
                };
                
                // The full stack trace goes to the browser console, and the user sees only the
                // message.
                Console.WriteLine("Currency save error " + e.Message + e.StackTrace);

                // Requests a re-render so the error result appears.
                StateHasChanged();
            }
        }
    }
}
