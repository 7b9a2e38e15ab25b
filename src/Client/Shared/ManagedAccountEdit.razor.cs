/*
 * Builds, by hand, the Blazor render tree of an edit form for one managed payment account, and
 * saves it through the injected repository. The parent supplies an account through LastAccount.
 * The first value is copied into Account through a serialize and deserialize round trip. Every
 * input binds to that copy, and LastAccount feeds the read-only reference columns. Save strips the
 * linked objects from the copy and sends it to the repository. On a zero result code it takes the
 * returned account and calls OnChange; any other result, or an exception, is kept in answer for
 * ErrorResultMessage to show.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using shared;
using templates;

namespace manager.client.Shared
{
    /// <summary>
    /// Component with no markup file: all output comes from the BuildRenderTree override below, and
    /// state lives in the Account copy and the last save result.
    /// </summary>
    public class ManagedAccountEdit : ComponentBase
    {
        // ReSharper disable UnusedAutoPropertyAccessor.Global
        [Parameter] public PaySysManagedAccount LastAccount
        {
            // Returns the latest parent value, not the edited copy, so the reference columns in
            // BuildRenderTree always show what the parent last pushed.
            get => lastAccount;
            // Only the first non-null value becomes the edited Account. Later parameter pushes
            // from the parent only refresh lastAccount. This keeps the admin's unsaved input from
            // being replaced on every parent re-render, while the reference columns still show the
            // latest values. The edited Account is a copy, so unsaved input never reaches the
            // parent's object.
            set
            {
                if (Account == null)
                    Account = repository.Deserialize<PaySysManagedAccount>(repository.Serialize(value));
                lastAccount = value;
            }
        }

        /// <summary>
        /// Called by the cancel handler with no arguments; when the parent leaves it null, the "В
        /// список" button does nothing.
        /// </summary>
        [Parameter] public Action OnCancel { get; set; }

        /// <summary>
        /// Called only after a save returns code 0, and after Account has already been replaced
        /// with the server's value.
        /// </summary>
        [Parameter] public Action OnChange { get; set; }

        /// <summary>
        /// Backing field for LastAccount; BuildRenderTree reads it for the right-hand "max /
        /// current" and priority columns.
        /// </summary>
        private PaySysManagedAccount lastAccount;

        /// <summary>
        /// Result of the latest save, or of the caught exception; passed unchanged to
        /// ErrorResultMessage on every render.
        /// </summary>
        private Result<PaySysManagedAccount> answer { get; set; }

        /// <summary>
        /// The working copy that every editable input reads and writes; while it is null the form
        /// is replaced by the Loading component.
        /// </summary>
        private PaySysManagedAccount Account { get; set; }

        /// <summary>
        /// Runs on every render. The sequence numbers are fixed to their source positions and the
        /// renderer diff matches frames by them, so a new element needs fresh numbers that keep the
        /// order rising, not reused ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Returning early here also keeps every LastAccount read further down from running
            // before an account has arrived.
            if (Account == null)
            {
                builder.OpenComponent<Loading>(0);
                builder.CloseComponent();
                return;
            }

            // Активность
            builder.OpenElement(1, "div");
            // First group: two bound admin toggles, each followed by a disabled box showing the
            // matching status of the copy.
            builder.AddAttribute(2, "class", "input-group mb-2");
            builder.AddMarkupContent(3, "<div class=\"input-group-prepend\"><span class=\"input-group-text\">Активность</span></div>");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "custom-control custom-checkbox form-control");
            builder.OpenElement(6, "input");
            builder.AddAttribute(7, "type", "checkbox");
            builder.AddAttribute(8, "class", "custom-control-input ml-3");
            builder.AddAttribute(9, "id", "customCheck1");
            // The same bool pair appears for each bound checkbox: FormatValue gives the value to
            // render, and the binder at the next line parses the change event back into the
            // property of the copy.
            builder.AddAttribute(10, "checked", BindConverter.FormatValue(Account.InActiveAdmin));
            builder.AddAttribute(11, "onchange", EventCallback.Factory.CreateBinder(this, value => Account.InActiveAdmin = value, Account.InActiveAdmin));
            // Tells the renderer that onchange updates "checked", so its stored frame follows the
            // browser state; without it, a later render that sets the old value again could see no
            // difference and leave the box out of step.
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            // The custom-control styling hides the real input and draws the box on the label, so
            // clicks work only through this for attribute, which must match the input id above
            // exactly.
            builder.AddMarkupContent(12, "<label class=\"custom-control-label ml-2\" for=\"customCheck1\">Приём</label>");
            builder.CloseElement();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "custom-control custom-checkbox form-control");
            builder.OpenElement(15, "input");
            builder.AddAttribute(16, "type", "checkbox");
            builder.AddAttribute(17, "title", "Автоматический статус");
            builder.AddAttribute(18, "class", "custom-control-input");
            builder.AddAttribute(19, "id", "customCheckInActive");
            // Attribute with no value renders as a bare boolean attribute, so this status box
            // can't be toggled by the user.
            builder.AddAttribute(20, "disabled");
            // Plain value with no binder: InActive is only shown here and nothing in this
            // component writes it.
            builder.AddAttribute(21, "checked", Account.InActive);
            builder.CloseElement();
            builder.AddMarkupContent(22, "<label class=\"custom-control-label ml-2\" for=\"customCheckInActive\">Статус</label>");
            builder.CloseElement();

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "custom-control custom-checkbox form-control");
            builder.OpenElement(25, "input");
            builder.AddAttribute(26, "type", "checkbox");
            builder.AddAttribute(27, "class", "custom-control-input ml-3");
            builder.AddAttribute(28, "id", "customCheck3");
            builder.AddAttribute(29, "checked", BindConverter.FormatValue(Account.OutActiveAdmin));
            builder.AddAttribute(30, "onchange", EventCallback.Factory.CreateBinder(this, value => Account.OutActiveAdmin = value, Account.OutActiveAdmin));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(31, "<label class=\"custom-control-label ml-2\" for=\"customCheck3\">Отправка</label>");
            builder.CloseElement();

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "custom-control custom-checkbox form-control");
            builder.OpenElement(34, "input");
            builder.AddAttribute(35, "type", "checkbox");
            builder.AddAttribute(36, "title", "Автоматический статус");
            builder.AddAttribute(37, "class", "custom-control-input");
            builder.AddAttribute(38, "id", "customCheckOutActive");
            builder.AddAttribute(39, "disabled");
            // Read-only mirror of OutActive, built like the InActive box; saving sends whatever
            // value the copy holds.
            builder.AddAttribute(40, "checked", Account.OutActive);
            builder.CloseElement();
            builder.AddMarkupContent(41, "<label class=\"custom-control-label ml-2\" for=\"customCheckOutActive\">Статус</label>");
            builder.CloseElement();
            builder.CloseElement();

            // Учет в резервах
            builder.OpenElement(42, "div");
            // Second group: two bound toggles for BuyReserveUse and SellReserveUse, laid out like
            // the admin toggles but with no status boxes.
            builder.AddAttribute(43, "class", "input-group mb-2");
            builder.AddMarkupContent(44, "<div class=\"input-group-prepend\"><span class=\"input-group-text\">Учет в резервах</span></div>");

            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "custom-control custom-checkbox form-control");
            builder.OpenElement(47, "input");
            builder.AddAttribute(48, "type", "checkbox");
            builder.AddAttribute(49, "class", "custom-control-input ml-3");
            builder.AddAttribute(50, "id", "customCheckBuyReserveUse");
            builder.AddAttribute(51, "checked", BindConverter.FormatValue(Account.BuyReserveUse));
            builder.AddAttribute(52, "onchange", EventCallback.Factory.CreateBinder(this, value => Account.BuyReserveUse = value, Account.BuyReserveUse));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(53, "<label class=\"custom-control-label ml-2\" for=\"customCheckBuyReserveUse\">Приём</label>");
            builder.CloseElement();

            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "custom-control custom-checkbox form-control");
            builder.OpenElement(56, "input");
            builder.AddAttribute(57, "type", "checkbox");
            builder.AddAttribute(58, "class", "custom-control-input ml-3");
            builder.AddAttribute(59, "id", "customCheckSellReserveUse");
            builder.AddAttribute(60, "checked", BindConverter.FormatValue(Account.SellReserveUse));
            builder.AddAttribute(61, "onchange", EventCallback.Factory.CreateBinder(this, value => Account.SellReserveUse = value, Account.SellReserveUse));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(62, "<label class=\"custom-control-label ml-2\" for=\"customCheckSellReserveUse\">Отправка</label>");
            builder.CloseElement();
            builder.CloseElement();

            // Загрузка операций и дуплекс
            builder.OpenElement(63, "div");
            // Third group puts two prepend labels and two checkboxes in one row: Checking, then
            // InOutUsingCrossing.
            builder.AddAttribute(64, "class", "input-group mb-2");
            builder.AddMarkupContent(65, "<div class=\"input-group-prepend\"><span class=\"input-group-text\">Загрузка операций по счету</span></div>");

            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "custom-control custom-checkbox form-control");
            builder.OpenElement(68, "input");
            builder.AddAttribute(69, "type", "checkbox");
            builder.AddAttribute(70, "title", "Производить чтение");
            builder.AddAttribute(71, "class", "custom-control-input ml-3");
            builder.AddAttribute(72, "id", "customCheckChecking");
            builder.AddAttribute(73, "checked", BindConverter.FormatValue(Account.Checking));
            builder.AddAttribute(74, "onchange", EventCallback.Factory.CreateBinder(this, value => Account.Checking = value, Account.Checking));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(75, "<label class=\"custom-control-label ml-2\" for=\"customCheckChecking\">Загружать</label>");
            builder.CloseElement();

            // Second prepend inside the same input-group, so the duplex label sits between the two
            // checkboxes rather than starting a new row.
            builder.AddMarkupContent(76, "<div class=\"input-group-prepend\"><span class=\"input-group-text\">Дуплекс</span></div>");
            builder.OpenElement(77, "div");
            builder.AddAttribute(78, "class", "custom-control custom-checkbox form-control");
            builder.OpenElement(79, "input");
            builder.AddAttribute(80, "type", "checkbox");
            builder.AddAttribute(81, "title", "Одновременный приём и отправка");
            builder.AddAttribute(82, "class", "custom-control-input ml-3");
            builder.AddAttribute(83, "id", "customCheckInOutUsingCrossing");
            builder.AddAttribute(84, "checked", BindConverter.FormatValue(Account.InOutUsingCrossing));
            builder.AddAttribute(85, "onchange", EventCallback.Factory.CreateBinder(this, value => Account.InOutUsingCrossing = value, Account.InOutUsingCrossing));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(86, "<label class=\"custom-control-label ml-2\" for=\"customCheckInOutUsingCrossing\">Включён</label>");
            builder.CloseElement();
            builder.CloseElement();

            // Одновременные приёмы
            builder.OpenElement(87, "div");
            builder.AddAttribute(88, "class", "input-group mb-2 no-gutters");
            // Count rows hold three cells: an editable maximum, an editable current count, and a
            // reference "max / current" taken from LastAccount.
            builder.AddMarkupContent(89, "<div class=\"input-group-prepend col-sm-8\"><span class=\"input-group-text col-sm\">Одновременных приёмов максимум / текущее</span></div>");

            builder.OpenElement(90, "input");
            builder.AddAttribute(91, "type", "number");
            builder.AddAttribute(92, "class", "form-control col-sm-1 text-right");
            builder.AddAttribute(93, "placeholder", "Макс");
            builder.AddAttribute(94, "aria-label", "Максимальное значение");
            builder.AddAttribute(95, "step", "1");
            // InvariantCulture keeps formatting and parsing independent of the browser culture,
            // which matches what number inputs expect, for example "12" and never a
            // culture-specific grouping.
            builder.AddAttribute(96, "value", BindConverter.FormatValue(Account.InUsingCountMax, CultureInfo.InvariantCulture));
            // onchange, not oninput: the value reaches Account only when the field commits,
            // normally when it loses focus, so nothing is written while the user types.
            builder.AddAttribute(97, "onchange", EventCallback.Factory.CreateBinder(this, value => Account.InUsingCountMax = value, Account.InUsingCountMax, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.OpenElement(98, "input");
            builder.AddAttribute(99, "type", "number");
            builder.AddAttribute(100, "class", "form-control col-sm-1 text-right");
            builder.AddAttribute(101, "placeholder", "Тек");
            builder.AddAttribute(102, "aria-label", "Текущее значение");
            builder.AddAttribute(103, "step", "1");
            builder.AddAttribute(104, "value", BindConverter.FormatValue(Account.InUsingCount, CultureInfo.InvariantCulture));
            builder.AddAttribute(105, "onchange", EventCallback.Factory.CreateBinder(this, value => Account.InUsingCount = value, Account.InUsingCount, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.OpenElement(106, "div");
            builder.AddAttribute(107, "class", "input-group-append col-sm-2");
            builder.OpenElement(108, "span");
            builder.AddAttribute(109, "class", "input-group-text col-sm justify-content-end");
            // Shows the parent's values beside the edited ones; for example, if the parent holds
            // max 5 and current 2 while the copy says 8, the inputs show 8 and the column reads "5
            // / 2" until the parent pushes a new account.
            builder.AddContent(110, LastAccount.InUsingCountMax);
            builder.AddContent(111, " / ");
            builder.AddContent(112, LastAccount.InUsingCount);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Одновременные отправки
            builder.OpenElement(113, "div");
            // Same three-cell layout as the receiving counts, bound to OutUsingCountMax and
            // OutUsingCount, with the reference column from LastAccount.
            builder.AddAttribute(114, "class", "input-group mb-2 no-gutters");
            builder.AddMarkupContent(115, "<div class=\"input-group-prepend col-sm-8\"><span class=\"input-group-text col-sm\">Одновременных отправок максимум / текущее</span></div>");

            builder.OpenElement(116, "input");
            builder.AddAttribute(117, "type", "number");
            builder.AddAttribute(118, "class", "form-control col-sm-1 text-right");
            builder.AddAttribute(119, "placeholder", "Макс");
            builder.AddAttribute(120, "aria-label", "Максимальное значение");
            builder.AddAttribute(121, "step", "1");
            builder.AddAttribute(122, "value", BindConverter.FormatValue(Account.OutUsingCountMax, CultureInfo.InvariantCulture));
            builder.AddAttribute(123, "onchange", EventCallback.Factory.CreateBinder(this, value => Account.OutUsingCountMax = value, Account.OutUsingCountMax, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.OpenElement(124, "input");
            builder.AddAttribute(125, "type", "number");
            builder.AddAttribute(126, "class", "form-control col-sm-1 text-right");
            builder.AddAttribute(127, "placeholder", "Тек");
            builder.AddAttribute(128, "aria-label", "Текущее значение");
            builder.AddAttribute(129, "step", "1");
            builder.AddAttribute(130, "value", BindConverter.FormatValue(Account.OutUsingCount, CultureInfo.InvariantCulture));
            builder.AddAttribute(131, "onchange", EventCallback.Factory.CreateBinder(this, value => Account.OutUsingCount = value, Account.OutUsingCount, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.OpenElement(132, "div");
            builder.AddAttribute(133, "class", "input-group-append col-sm-2");
            builder.OpenElement(134, "span");
            builder.AddAttribute(135, "class", "input-group-text col-sm justify-content-end");
            // Reads LastAccount again, so after a successful save and a new push from the parent
            // this column moves to the saved values without touching the inputs.
            builder.AddContent(136, LastAccount.OutUsingCountMax);
            builder.AddContent(137, " / ");
            builder.AddContent(138, LastAccount.OutUsingCount);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Информация
            builder.OpenElement(139, "div");
            builder.AddAttribute(140, "class", "input-group mb-2 no-gutters");
            // Multi-line Description field bound to the copy; like the text inputs it commits on
            // change, not on each keystroke.
            builder.OpenElement(141, "textarea");
            builder.AddAttribute(142, "rows", "10");
            builder.AddAttribute(143, "class", "form-control");
            builder.AddAttribute(144, "placeholder", "Информация");
            builder.AddAttribute(145, "aria-label", "");
            // FormatValue on a string passes it through, so a null Description renders an empty
            // textarea and the placeholder shows.
            builder.AddAttribute(146, "value", BindConverter.FormatValue(Account.Description));
            builder.AddAttribute(147, "onchange", EventCallback.Factory.CreateBinder(this, value => Account.Description = value, Account.Description));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            // Наименование
            builder.OpenElement(148, "div");
            builder.AddAttribute(149, "class", "input-group mb-2 no-gutters");
            builder.AddMarkupContent(150, "<div class=\"input-group-prepend\"><span class=\"input-group-text col-sm\">Наименование</span></div>");
            // Name is written back as plain text, with no trimming or checks here; an empty field
            // stores whatever string the change event carries.
            builder.OpenElement(151, "input");
            builder.AddAttribute(152, "type", "text");
            builder.AddAttribute(153, "class", "form-control");
            builder.AddAttribute(154, "placeholder", "Введите наименование счета");
            builder.AddAttribute(155, "aria-label", "Введите наименование счета");
            builder.AddAttribute(156, "value", BindConverter.FormatValue(Account.Name));
            builder.AddAttribute(157, "onchange", EventCallback.Factory.CreateBinder(this, value => Account.Name = value, Account.Name));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            // Приоритеты
            builder.OpenElement(158, "div");
            builder.AddAttribute(159, "class", "input-group mb-2 no-gutters");
            // Priority row: editable BuyPriority and SellPriority, then the parent's pair as "buy
            // / sell" for comparison.
            builder.AddMarkupContent(160, "<div class=\"input-group-prepend col-sm-8\"><span class=\"input-group-text col-sm\">Приоритет: получение/выплаты</span></div>");

            builder.OpenElement(161, "input");
            builder.AddAttribute(162, "type", "number");
            builder.AddAttribute(163, "class", "form-control col-sm-1 text-right");
            builder.AddAttribute(164, "placeholder", "Приём");
            builder.AddAttribute(165, "aria-label", "Приоритет выбора счета для приема");
            builder.AddAttribute(166, "step", "1");
            // Parsed with InvariantCulture like the count inputs, so the same text always gives
            // the same integer whatever the browser culture.
            builder.AddAttribute(167, "value", BindConverter.FormatValue(Account.BuyPriority, CultureInfo.InvariantCulture));
            builder.AddAttribute(168, "onchange", EventCallback.Factory.CreateBinder(this, value => Account.BuyPriority = value, Account.BuyPriority, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.OpenElement(169, "input");
            builder.AddAttribute(170, "type", "number");
            builder.AddAttribute(171, "class", "form-control col-sm-1 text-right");
            builder.AddAttribute(172, "placeholder", "Выплаты");
            builder.AddAttribute(173, "aria-label", "Приоритет выбора счета для выплат");
            builder.AddAttribute(174, "step", "1");
            builder.AddAttribute(175, "value", BindConverter.FormatValue(Account.SellPriority, CultureInfo.InvariantCulture));
            builder.AddAttribute(176, "onchange", EventCallback.Factory.CreateBinder(this, value => Account.SellPriority = value, Account.SellPriority, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.OpenElement(177, "div");
            builder.AddAttribute(178, "class", "input-group-append col-sm-2");
            builder.OpenElement(179, "span");
            builder.AddAttribute(180, "class", "input-group-text col-sm justify-content-end");
            // Reference values from LastAccount; with parent priorities 3 and 7 this span reads "3
            // / 7" however the inputs have been edited.
            builder.AddContent(181, LastAccount.BuyPriority);
            builder.AddContent(182, " / ");
            builder.AddContent(183, LastAccount.SellPriority);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Режим
            builder.OpenElement(184, "div");
            builder.AddAttribute(185, "class", "input-group mb-2 no-gutters");
            builder.AddMarkupContent(186, "<div class=\"input-group-prepend\"><span class=\"input-group-text col-sm\">Режим</span></div>");
            builder.OpenElement(187, "input");
            builder.AddAttribute(188, "type", "text");
            builder.AddAttribute(189, "class", "form-control");
            builder.AddAttribute(190, "placeholder", "Укажите режим работы");
            builder.AddAttribute(191, "aria-label", "Укажите режим работы");
            // Mode is free text bound to the copy; its allowed values are not checked here, so any
            // string is sent on save.
            builder.AddAttribute(192, "value", BindConverter.FormatValue(Account.Mode));
            builder.AddAttribute(193, "onchange", EventCallback.Factory.CreateBinder(this, value => Account.Mode = value, Account.Mode));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            // Кнопки
            builder.OpenElement(194, "div");
            builder.AddAttribute(195, "class", "text-right my-2");
            builder.OpenElement(196, "button");
            builder.AddAttribute(197, "class", "btn btn-outline-secondary");
            // Cancel does not restore the copy; the unsaved input stays in Account, and only the
            // parent callback decides what happens next.
            builder.AddAttribute(198, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, cancel));
            builder.AddMarkupContent(199, "В список");
            builder.CloseElement();
            // Whitespace markup keeps a visible gap between the two inline buttons, as the source
            // markup would.
            builder.AddMarkupContent(200, "\n        ");
            builder.OpenElement(201, "button");
            builder.AddAttribute(202, "class", "btn btn-primary");
            // save returns a Task, so the event callback awaits it and renders again after it
            // completes, which shows the final answer on success.
            builder.AddAttribute(203, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, save));
            builder.AddMarkupContent(204, "Сохранить");
            builder.CloseElement();
            builder.CloseElement();

            // Rendered on every pass, even when answer is null, so the component itself decides
            // whether there is anything to show.
            builder.OpenComponent<ErrorResultMessage>(205);
            // The value is null until the first save, and again for the moment a new save begins.
            builder.AddComponentParameter(206, "Response", answer);
            builder.AddComponentParameter(207, "Css", "mb-3");
            builder.CloseComponent();
        }

        /// <summary>
        /// Only forwards to the parent; no state of this component changes.
        /// </summary>
        private void cancel()
        {
            OnCancel?.Invoke();
        }

        /// <summary>
        /// Runs as an async event handler: the part before the first await renders first, so the
        /// cleared answer hides the previous message while the request is in flight.
        /// </summary>
        private async Task save()
        {
            try
            {
                // Cleared before anything else so an old error or success result does not stay on
                // screen during the new save.
                answer = null;

                // Уводим редактирование связанных с записью объектов, чтобы не было запутывания
                Account.Account = null;
                // These references are cleared on the copy only, never on LastAccount, so the
                // reference columns keep working even when the save fails.
                Account.Currency = null;
                Account.PaySystem = null;
                Account.Balances = null;
                Account.Provider = null;

                // Any exception from the repository call, including one thrown before it sends,
                // goes to the catch block, and answer keeps the null set above until then.
                answer = await repository.SetManagedAccount(Account);
                // Code 0 is the only result treated as success; any other code leaves the edited
                // copy as it is, so the user can correct it and save again.
                if (answer.Code == 0)
                {
                    // Takes the server's returned object as the new working copy; later parameter
                    // pushes still don't replace it, because Account is no longer null.
                    Account = answer.Value;
                    // Invoked after Account is updated, so anything the parent does in response
                    // sees the saved state, and a new push from it refreshes LastAccount.
                    OnChange?.Invoke();
                }
            }
            catch (Exception e)
            {
                // Builds a failed result by hand so the error path renders through the same
                // ErrorResultMessage as a server-side failure, with Code nonzero so it never
                // matches the success check.
                answer = new Result<PaySysManagedAccount>
                {
                    Code = -1000,
                    Value = Account,
                    Description = "Exception " + e.Message
                };

                // Writes the message and stack trace to console output for diagnosis; the user
                // sees only the Description set above.
                Console.WriteLine($"Course save error " + e.Message + e.StackTrace);
                // Requests a render at once so the error message appears within the catch block
                // itself.
                StateHasChanged();
            }
        }

        /// <summary>
        /// Used twice: to clone the incoming account in the LastAccount setter and to send the
        /// edited copy on save.
        /// </summary>
        [Inject] private IManagerRepository repository { get; set; }

        [Inject] private LocalStorage storage { get; set; }
        // ReSharper restore UnusedAutoPropertyAccessor.Global
    }
}
