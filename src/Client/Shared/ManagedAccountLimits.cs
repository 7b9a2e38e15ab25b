/*
 * A Blazor component, built by hand as a render tree, that shows and edits the limits of one
 * managed account. The Account setter takes a new value only while none is held or after a
 * successful save or server-side delete has set needUpdate, so a parent re-render does not
 * overwrite rows being edited. OnParametersSetAsync loads the limit settings once an account is
 * present, and rows appear only when both the account's limits and the settings are non-empty.
 * Add, delete and save work on the account's Limits list and the repository, and the last save
 * result is passed to ErrorResultMessage under the card.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using shared;
using templates;

namespace manager.client.Shared
{
    public class ManagedAccountLimits: ComponentBase
    {
        /// <summary>
        /// Backing field for Account; it is the object every handler edits in place.
        /// </summary>
        PaySysManagedAccount? account = null;
        [Parameter]
        public PaySysManagedAccount? Account 
        { 
            get { return account; }
            set {
                // Example: the parent passes a fresh account while the user is typing; with
                // needUpdate false the new value is dropped. After a successful save or stored
                // delete, the next assignment replaces the account and clears the flag again.
                if (account == null || needUpdate)
                {
                    account = value;
                    needUpdate = false;
                }
            }
        }
        /// <summary>
        /// Stays null until the repository answers with code 0; while it is null or empty, addLimit
        /// does nothing and no limit rows render.
        /// </summary>
        List<AccountLimitSetting>? settings = null;
        [Inject]
        NavigationManager UriHelper { get; set; }
        [Inject]
        IManagerRepository repository { get; set; }
        /// <summary>
        /// Runs after every parameter set, so the settings are fetched again each time the parent
        /// passes parameters while an account is held; a nonzero code keeps the settings already
        /// loaded.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (account != null)
            {
                var res = await repository.LimitSettings();
                if (res.Code == 0)
                {
                    settings = res.Value;
                    StateHasChanged();
                }
            }
        }
        /// <summary>
        /// Set only after the server has accepted a change, opening the Account setter to one
        /// replacement.
        /// </summary>
        bool needUpdate = false;
        async Task openSettings()
        {
            UriHelper.NavigateTo("/limitsettings");
        }
        /// <summary>
        /// A new row takes the first setting and that setting's Amount as its remainder; for
        /// example, a first setting with Amount 500 gives Remain 500. Its ID stays 0, which marks
        /// it as unsaved until updateLimit stores it.
        /// </summary>
        async Task addLimit()
        {
            if (account != null)
            {
                if (settings?.Count > 0)
                {
                    var setting = settings.First();
                    account.Limits.Add(new AccountLimit()
                    {
                        AccountID = account.ID,
                        SettingID = setting.ID,
                        Remain = setting.Amount
                    });
                    StateHasChanged();
                }
            }
        }
        /// <summary>
        /// An ID of 0 means the row was never stored, so it is only dropped from the list. A stored
        /// row is removed from the repository first and leaves the list only on code 0. A refused
        /// removal keeps the row and does not change answer.
        /// </summary>
        async Task deleteLimit(AccountLimit limit)
        {
            if (limit.ID == 0)
            {
                account.Limits.Remove(limit);
                StateHasChanged();
            }
            else
            {
                var res = await repository.LimitRemove(limit.ID);
                if (res.Code == 0)
                {
                    account.Limits.Remove(limit);
                    needUpdate = true;
                    StateHasChanged();
                }
            }
        }
        /// <summary>
        /// The limit is sent whether it is new or existing. On success it takes the stored ID and
        /// needUpdate lets the parent's next assignment bring back the stored state; a refusal is
        /// shown under the list.
        /// </summary>
        async Task updateLimit(AccountLimit limit)
        {
            // answer is replaced on every save, so the message under the list always reflects the
            // latest save attempt only.
            answer = await repository.LimitCreateUpdate(limit);
            if (answer.Code == 0)
            {
                limit.ID = answer.Value.ID;
                needUpdate = true;
            }
        }
        /// <summary>
        /// Null until the first save; it is handed to ErrorResultMessage on every render.
        /// </summary>
        Result<AccountLimit>? answer;
        async Task selectType(ChangeEventArgs args, AccountLimit limit)
        {
            // The option value is the setting ID rendered as text, so it parses back to the ID.
            // Choosing a setting resets Remain to that setting's Amount; a remainder typed earlier
            // is replaced, for example 120 becomes 500 when the chosen setting's Amount is 500.
            var settid = int.Parse(args.Value.ToString());
            limit.SettingID = settid;
            limit.Remain = settings.Single(s => s.ID == settid).Amount;
        }
        /// <summary>
        /// Sequence numbers are fixed per source position, so every row in the loop reuses numbers
        /// 19 to 59 and the diff matches rows by order.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card-body d-flex p-0");
            builder.OpenElement(4, "ul");
            builder.AddAttribute(5, "class", "list-group list-group-flush flex-fill");

            builder.OpenElement(6, "li");
            builder.AddAttribute(7, "class", "list-group-item d-flex justify-content-between lh-condensed p-2 align-items-center");
            builder.AddMarkupContent(8, "<h5 class=\"mb-0\">Лимиты</h5>\n");
            builder.OpenElement(9, "div");
            builder.OpenElement(10, "button");
            builder.AddAttribute(11, "class", "btn btn-info mr-3");
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, openSettings));
            builder.AddMarkupContent(13, "Настройки");
            builder.CloseElement();
            builder.AddMarkupContent(14, "\n");
            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "class", "btn btn-success");
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, addLimit));
            builder.AddMarkupContent(18, "Добавить");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Both lists must be non-empty, because each row's select is filled from settings.
            if (account?.Limits?.Count > 0 && settings?.Count > 0)
            {
                foreach (var limit in account.Limits)
                {
                    builder.OpenElement(19, "li");
                    builder.AddAttribute(20, "class", "list-group-item d-flex justify-content-between lh-condensed p-2");

                    builder.OpenElement(21, "div");
                    builder.AddAttribute(22, "class", "input-group");
                    builder.OpenElement(23, "select");
                    builder.AddAttribute(24, "class", "form-control");
                    builder.AddAttribute(25, "id", "accountLimitTimePeriod");
                    // foreach gives a fresh limit variable on each pass, so each row's handlers
                    // are bound to their own limit.
                    builder.AddAttribute(26, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs args) => selectType(args, limit)));
                    foreach (var setting in settings)
                    {
                        builder.OpenElement(27, "option");
                        builder.AddAttribute(28, "value", setting.ID);
                        // Marks as selected the option whose ID matches the row's current setting.
                        builder.AddAttribute(29, "selected", setting.ID == limit.SettingID);
                        builder.AddContent(30, setting.Name);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(31, "\n");

                    builder.OpenElement(32, "div");
                    builder.AddAttribute(33, "class", "input-group ml-1");
                    builder.OpenElement(34, "input");
                    builder.AddAttribute(35, "type", "datetime-local");
                    builder.AddAttribute(36, "class", "form-control");
                    builder.AddAttribute(37, "placeholder", "Время обновления");
                    builder.AddAttribute(38, "aria-label", "Время обновления");
                    // A datetime-local input shows the value to the minute; the framework hands
                    // the changed value over with seconds.
                    builder.AddAttribute(39, "value", BindConverter.FormatValue(limit.Expired, "yyyy-MM-ddTHH:mm", CultureInfo.InvariantCulture));
                    builder.AddAttribute(40, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime value) => limit.Expired = value, limit.Expired, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
                    // Tells the renderer that this onchange updates the value attribute, so the
                    // DOM value and the rendered value stay in sync.
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(41, "\n");

                    builder.OpenElement(42, "div");
                    builder.AddAttribute(43, "class", "input-group ml-1");
                    builder.OpenElement(44, "input");
                    builder.AddAttribute(45, "type", "number");
                    builder.AddAttribute(46, "class", "form-control");
                    builder.AddAttribute(47, "placeholder", "Остаток");
                    builder.AddAttribute(48, "value", BindConverter.FormatValue(limit.Remain, CultureInfo.InvariantCulture));
                    // Invariant culture makes the number field use a dot as the decimal separator,
                    // matching the formatted value above.
                    builder.AddAttribute(49, "onchange", EventCallback.Factory.CreateBinder(this, (decimal value) => limit.Remain = value, limit.Remain, CultureInfo.InvariantCulture));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(50, "\n");

                    builder.OpenElement(51, "span");
                    builder.AddAttribute(52, "class", "input-group-text ml-1");
                    // Clicking the cross runs deleteLimit for this row's limit.
                    builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => deleteLimit(limit)));
                    builder.AddMarkupContent(54, "<span class=\"oi oi-circle-x text-danger\" aria-hidden=\"true\" title=\"Удалить смену\"></span>");
                    builder.CloseElement();
                    builder.AddMarkupContent(55, "\n");

                    builder.OpenElement(56, "span");
                    builder.AddAttribute(57, "class", "input-group-text ml-1");
                    // Clicking the check mark saves this row through updateLimit.
                    builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => updateLimit(limit)));
                    builder.AddMarkupContent(59, "<span class=\"oi oi-circle-check text-success\" aria-hidden=\"true\" title=\"Сохранить смену\"></span>");
                    builder.CloseElement();

                    builder.CloseElement();
                }
            }

            // Closes the list, the card body and the card, in that order.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The message sits after the card and gets answer, which is null until the first save.
            builder.OpenComponent<ErrorResultMessage>(60);
            builder.AddComponentParameter(61, "Response", answer);
            builder.AddComponentParameter(62, "Css", "mt-2");
            builder.CloseComponent();
        }
    }
}
