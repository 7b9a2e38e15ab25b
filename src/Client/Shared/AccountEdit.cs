/*
 * Edits a payment-system account in a Blazor form. Parameters are taken over into a private field
 * only when an account first arrives or NeedRefresh is set. The injected repository loads the
 * payment-system list and, for the chosen system, that system's currencies. Inputs write straight
 * into that same object, so edits land on the instance the parent passed in. Save raises
 * NeedRefresh before handing the object to OnChange, so the next parameter pass takes Account
 * again. Cancel only calls OnCancel, and a Loading component is shown until an account is present.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using shared;

namespace manager.client.Shared
{
    //Компонент карточки счета платежной системы
    public class AccountEdit : ComponentBase
    {
        //Редактируемый счет
        PaySysAccount account;
        //Счет платежной системы
        [Parameter]
        public PaySysAccount Account { get; set; }
        //Внешняя функция, вызываемая при нажатии кнопки "Отменить"
        [Parameter]
        public Func<Task> OnCancel { get; set; }
        //Внешняя функция вызываемая при нажатии кнопки "Сохранить"
        [Parameter]
        public Func<PaySysAccount, Task> OnChange { get; set; }
        //Флаг редактирования платежной системы
        [Parameter]
        public bool EditPaySystem { get; set; }
        //Флаг редактирования валюты
        [Parameter]
        public bool EditCurrency { get; set; }
        //Доступные платежные системы
        List<PaySysInfo> paySystems { get; set; }
        //Доступные валюты
        List<Currency> currencies { get; set; }
        //Выбранная платежная система
        int selectedSys
        {
            // Zero stands for "no system", both when no account is loaded and as the guard value
            // checked by OnParametersSet and loadCurs.
            get => account != null ? (int)account.PaySystemID : 0;
            // Changing the payment system clears the currency, which belongs to the old system, and
            // reloads the currency list for the new one.
            set { if (account != null) { account.PaySystemID = (PaySystemIds)value; account.CurrencyID = null; account.Currency = null; loadCurs(); } }
        }
        //Выбранная валюта
        int selectedCur { get => (int?)account?.CurrencyID ?? 0; set { if (account != null) { if (value == 0) account.CurrencyID = null; else account.CurrencyID = (CurrencyIds)value; } } }
        //Наименование клиента - владельца счета
        string clientName { get => account == null || account.ClientID == null ? "Не указан" : !string.IsNullOrWhiteSpace(account.Client?.Name) ? account.Client.Name : account.ClientID.ToString(); }
        //Обработчик изменения параметров. Перезагружает счет, если он появился или взведен флаг необходимости перезагрузки
        protected override void OnParametersSet()
        {
            // NeedRefresh starts as true, so the very first pass enters even with a null Account.
            // After that pass only a newly arriving Account or a save re-enters. For example:
            // first pass with Account null leaves account null and clears NeedRefresh; a later
            // pass with Account set then passes the first condition.
            if ((Account != null && account == null) || NeedRefresh)
            {
                // A reference assignment, not a copy: every change made by the form is visible in
                // the parent's object at once.
                account = Account;
                NeedRefresh = false;
                // Replaces the Loading placeholder with the form as soon as the account is known,
                // before the lists arrive.
                StateHasChanged();

                // Neither load is awaited; each one calls StateHasChanged itself when its data
                // arrives. The system list is kept once loaded successfully; after a failure it
                // stays null and is requested again on the next refresh.
                if (paySystems == null)
                    loadSys();
                // Reads the account assigned just above, so currencies are only requested when
                // that account already has a payment system.
                if (selectedSys != 0)
                    loadCurs();
            }
        }
        //Функция загрузки платежных систем
        async Task loadSys()
        {
            try
            {
                // The repository returns a result with a Code and a Value; only Code 0 is treated
                // as success, any other code just logs Description.
                var res = await repository.GetPaySystems();

                if (res.Code == 0)
                {
                    paySystems = res.Value;
                    // Needed because this runs after OnParametersSet has returned, outside the
                    // normal render cycle.
                    StateHasChanged();
                }
                else
                    Console.WriteLine(res.Description);
            }
            catch (Exception e)
            {
                // Errors are only logged; the select then keeps falling back to the account's own
                // payment system or the "Не выбрана" option.
                Console.WriteLine(e.Message);
            }
        }
        //Функция загрузки валют
        async Task loadCurs()
        {
            try
            {
                // Guards against requesting currencies for system 0, which reaches here when
                // selectedSys is set to 0 or the account has no system yet.
                if (selectedSys != 0)
                {
                    var res = await repository.GetCurrencies((PaySystemIds)selectedSys);

                    if (res.Code == 0)
                    {
                        // Appends an entry with ID 0 to the fetched list. Choosing it makes
                        // selectedCur write null into CurrencyID, so a currency can be cleared
                        // from the form.
                        res.Value.Add(new Currency() { ID = 0, AdminName = "Не выбрана" });
                        // The list is replaced, not merged, so after a system change only that
                        // system's currencies plus the ID 0 entry are offered.
                        currencies = res.Value;
                        StateHasChanged();
                    }
                    else
                        Console.WriteLine(res.Description);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
        //Функция отработки нажатия кнопки "Отмена"
        async Task cancel()
        {
            // Both callbacks are optional parameters; without a handler the button does nothing.
            if (OnCancel != null)
                await OnCancel();
        }
        //Функция отработки нажатия кнопки "Сохранить"
        async Task save()
        {
            // Set before OnChange runs, so when the parent reacts by passing parameters again,
            // OnParametersSet reloads account from Account instead of keeping the edited instance.
            NeedRefresh = true;
            if (OnChange != null)
                await OnChange(account);
        }

        //REST интерфейс для доступа к таблицам БД
        [Inject]
        IManagerRepository repository { get; set; }
        //Флаг необходимости перезагрузки. Взводится при сохранении счета.
        public bool NeedRefresh { get; set; } = true;
        /// <summary>
        /// Sequence numbers passed to the builder must stay fixed per source position so the
        /// diffing can match elements between renders. Repeated numbers inside loops are expected.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Until OnParametersSet has assigned an account, only the Loading component is
            // rendered.
            if (account == null)
            {
                __builder.OpenComponent<Loading>(0);
                __builder.CloseComponent();
            }
            else
            {
                __builder.OpenElement(1, "div");
                __builder.AddAttribute(2, "class", "input-group mb-3 no-gutters");
                __builder.AddMarkupContent(3, "<div class=\"input-group-prepend col-sm\"><span class=\"input-group-text col-sm\">Платежная система</span></div>\n        ");
                __builder.OpenElement(4, "select");
                __builder.AddAttribute(5, "class", "form-control col-sm pl-3");
                // Option values are the integer IDs written below, so int.Parse gets e.g. "3".
                // Assigning selectedSys clears the currency and starts a reload of the currency
                // list.
                __builder.AddAttribute(6, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, (ChangeEventArgs e) => { selectedSys = int.Parse(e.Value.ToString()); }));
                // The select stays rendered but inactive when the parent does not allow changing
                // the payment system.
                __builder.AddAttribute(7, "disabled", !EditPaySystem);
                if (paySystems != null)
                    {
                    foreach (var p in paySystems)
                    {
                        __builder.OpenElement(8, "option");
                        // Marks the option whose ID equals the account's current system, so the
                        // select shows it.
                        __builder.AddAttribute(9, "selected", (int)p.ID == selectedSys);
                        __builder.AddAttribute(10, "value", (int)p.ID);
                        __builder.AddContent(12, p.AdminName);
                        __builder.CloseElement();
                    }
                }
                else if (account.PaySystem != null)
                {
                    __builder.OpenElement(13, "option");
                    __builder.AddAttribute(14, "selected");
                    __builder.AddAttribute(15, "value", (int)account.PaySystemID);
                    __builder.AddContent(16, account.PaySystem.AdminName);
                    __builder.CloseElement();
                }
                else
                {
                    // Neither a list nor a system on the account: a lone option with value 0 is
                    // shown.
                    __builder.OpenElement(17, "option");
                    __builder.AddAttribute(18, "selected");
                    __builder.AddAttribute(19, "value", "0");
                    __builder.AddMarkupContent(20, "Не выбрана");
                    __builder.CloseElement();
                }
                // Closes the select; the next CloseElement closes its input-group div.
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(21, "\n    ");
                __builder.OpenElement(22, "div");
                __builder.AddAttribute(23, "class", "input-group mb-3 no-gutters");
                __builder.AddMarkupContent(24, "<div class=\"input-group-prepend col-sm\"><span class=\"input-group-text col-sm\">Реквизит</span></div>\n        ");
                __builder.OpenElement(25, "input");
                __builder.AddAttribute(26, "type", "text");
                __builder.AddAttribute(27, "class", "form-control col-sm pl-3");
                __builder.AddAttribute(28, "placeholder", "Номер счета");
                __builder.AddAttribute(29, "aria-label", "Номер счета");
                __builder.AddAttribute(30, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(account.Record));
                // The binder writes the typed text into account.Record when the input fires
                // onchange, that is on blur or Enter, not on every key.
                __builder.AddAttribute(31, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder<System.String>(this, __value => account.Record = __value, account.Record));
                __builder.SetUpdatesAttributeName("value");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(32, "\n    ");
                __builder.OpenElement(33, "div");
                __builder.AddAttribute(34, "class", "input-group mb-3 no-gutters");
                __builder.AddMarkupContent(35, "<div class=\"input-group-prepend col-sm\"><span class=\"input-group-text col-sm\">Реквизит вторичный</span></div>\n        ");
                __builder.OpenElement(36, "input");
                __builder.AddAttribute(37, "type", "text");
                __builder.AddAttribute(38, "class", "form-control col-sm pl-3");
                __builder.AddAttribute(39, "placeholder", "Номер счета");
                __builder.AddAttribute(40, "aria-label", "Номер счета");
                __builder.AddAttribute(41, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(account.SubRecord));
                // Same binding as the primary requisite, targeting SubRecord.
                __builder.AddAttribute(42, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder<System.String>(this, __value => account.SubRecord = __value, account.SubRecord));
                __builder.SetUpdatesAttributeName("value");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(43, "\n    ");
                __builder.OpenElement(44, "div");
                __builder.AddAttribute(45, "class", "input-group mb-3 no-gutters");
                __builder.AddMarkupContent(46, "<div class=\"input-group-prepend col-sm\"><span class=\"input-group-text col-sm\">Валюта</span></div>\n        ");
                __builder.OpenElement(47, "select");
                __builder.AddAttribute(48, "class", "form-control col-sm pl-3");
                // Option value 0 comes from the entry added in loadCurs and becomes a null
                // CurrencyID in the selectedCur setter.
                __builder.AddAttribute(49, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, (ChangeEventArgs e) => { selectedCur = int.Parse(e.Value.ToString()); }));
                // Inactive when the parent does not allow changing the currency.
                __builder.AddAttribute(50, "disabled", !EditCurrency);
                if (currencies != null)
                    {
                    foreach (var p in currencies)
                    {
                        __builder.OpenElement(51, "option");
                        // Compares against selectedCur, which maps a null CurrencyID to 0, so the
                        // "Не выбрана" entry is the one shown then.
                        __builder.AddAttribute(52, "selected", (int)p.ID == selectedCur);
                        __builder.AddAttribute(53, "value", (int)p.ID);
                        __builder.AddContent(55, p.AdminName);
                        __builder.CloseElement();
                    }
                }
                else if (account.Currency != null)
                {
                    __builder.OpenElement(56, "option");
                    __builder.AddAttribute(57, "selected");
                    __builder.AddAttribute(58, "value", (int)account.CurrencyID.Value);
                    __builder.AddContent(59, account.Currency.AdminName);
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(60, "option");
                    __builder.AddAttribute(61, "selected");
                    __builder.AddAttribute(62, "value", "0");
                    __builder.AddMarkupContent(63, "Не выбрана");
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
                // One extra labelled row per ExtInfo entry; the label comes from Title and the
                // input is bound to that entry's Storage, so edits go into the list item itself.
                if (account.ExtInfo?.Count > 0)
                {
                    foreach (var ext in account.ExtInfo)
                    {
                        __builder.OpenElement(64, "div");
                        __builder.AddAttribute(65, "class", "input-group mb-3 no-gutters");
                        __builder.OpenElement(66, "div");
                        __builder.AddAttribute(67, "class", "input-group-prepend col-sm");
                        __builder.OpenElement(68, "span");
                        __builder.AddAttribute(69, "class", "input-group-text col-sm");
                        __builder.AddContent(70, ext.Title);
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(71, "\n                ");
                        __builder.OpenElement(72, "input");
                        __builder.AddAttribute(73, "type", "text");
                        __builder.AddAttribute(74, "class", "form-control col-sm pl-3");
                        __builder.AddAttribute(75, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(ext.Storage));
                        __builder.AddAttribute(76, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder<System.String>(this, __value => ext.Storage = __value, ext.Storage));
                        __builder.SetUpdatesAttributeName("value");
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                }
                __builder.OpenElement(77, "div");
                __builder.AddAttribute(78, "class", "input-group mb-3 no-gutters");
                __builder.AddMarkupContent(79, "<div class=\"input-group-prepend col-sm\"><span class=\"input-group-text col-sm\">Владелец</span></div>\n        ");
                __builder.OpenElement(80, "input");
                __builder.AddAttribute(81, "type", "text");
                __builder.AddAttribute(82, "class", "form-control col-sm pl-3");
                __builder.AddAttribute(83, "placeholder");
                __builder.AddAttribute(84, "aria-label");
                // Read-only owner field. clientName gives "Не указан" without a ClientID,
                // otherwise the client's name, or the ID as text when the name is blank, e.g.
                // ClientID 42 with no loaded Client shows "42".
                __builder.AddAttribute(85, "value", clientName);
                __builder.AddAttribute(86, "disabled");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(87, "\n    ");
                __builder.OpenElement(88, "div");
                __builder.AddAttribute(89, "class", "input-group mb-3");
                __builder.AddMarkupContent(90, "<div class=\"input-group-prepend\"><span class=\"input-group-text\">Авторизация</span></div>\n        ");
                __builder.OpenElement(91, "div");
                __builder.AddAttribute(92, "class", "custom-control custom-checkbox form-control");
                __builder.OpenElement(93, "input");
                __builder.AddAttribute(94, "type", "checkbox");
                __builder.AddAttribute(95, "class", "custom-control-input");
                // The fixed id ties the label below to this checkbox through its for attribute.
                __builder.AddAttribute(96, "id", "customCheck1");
                __builder.AddAttribute(97, "checked", Microsoft.AspNetCore.Components.BindConverter.FormatValue(account.Authorized));
                // Writes the checkbox state straight into account.Authorized on change.
                __builder.AddAttribute(98, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder<System.Boolean>(this, __value => account.Authorized = __value, account.Authorized));
                __builder.SetUpdatesAttributeName("checked");
                __builder.CloseElement();
                __builder.AddMarkupContent(99, "\n            ");
                __builder.OpenElement(100, "label");
                // The label turns red while the account is not authorized; the class is recomputed
                // on every render, so it follows the checkbox.
                __builder.AddAttribute(101, "class", "custom-control-label ml-2 " + (account.Authorized ? "" : "text-danger"));
                __builder.AddAttribute(102, "for", "customCheck1");
                __builder.AddMarkupContent(103, "Прошел");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(104, "\n    ");
                __builder.OpenElement(105, "div");
                __builder.AddAttribute(106, "class", "text-right mb-3");
                __builder.OpenElement(107, "button");
                __builder.AddAttribute(108, "class", "btn btn-outline-secondary");
                // The lambda awaits cancel so that an exception from the parent's OnCancel
                // surfaces through the event callback.
                __builder.AddAttribute(109, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async () => { await cancel(); }));
                __builder.AddMarkupContent(110, "Отмена");
                __builder.CloseElement();
                __builder.AddMarkupContent(111, "\n        ");
                __builder.OpenElement(112, "button");
                __builder.AddAttribute(113, "class", "btn btn-primary");
                // Saving only forwards the edited account to OnChange; any persisting is left to
                // that handler.
                __builder.AddAttribute(114, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async () => { await save(); }));
                __builder.AddMarkupContent(115, "Сохранить");
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }
    }
}
