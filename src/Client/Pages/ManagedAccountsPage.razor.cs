/*
 * Shows the managed-accounts list under a page header with navigation buttons, and a popup form
 * for creating a new managed account. createOpen builds a fresh draft PaySysManagedAccount, and
 * the form's combo boxes and text boxes write straight into that draft. The System and Currency
 * properties cascade choices: picking a system reloads the currency list, and picking a currency
 * sets the draft's extra fields. OnParametersSetAsync loads the lookup lists, create sends the
 * draft to the repository, and the outcome is shown in the popup. Dispose releases the list
 * component captured during rendering.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using manager.client.Shared;
using manager.client.Templates;
using templates;
using DevExpress.Blazor;
using shared;

namespace manager.client.Pages
{

    [Route("/managedaccounts")]
    public class ManagedAccountsPage : ComponentBase, IDisposable
    {
        /// <summary>
        /// Every data load, the create call and page navigation go through this injected
        /// repository.
        /// </summary>
        [Inject]
        IManagerRepository repository { get; set; }

        /// <summary>
        /// Set by the reference capture in BuildRenderTree and used only so Dispose can release the
        /// list component.
        /// </summary>
        ManagedAccountList list { get; set; }
        /// <summary>
        /// Bound to the popup's Visible parameter. createOpen sets it to true, and VisibleChanged
        /// writes it back when the popup closes itself.
        /// </summary>
        private bool createVisible;
        /// <summary>
        /// Draft being created. It stays null until the first createOpen, and the popup renders the
        /// form only while its Account is non-null.
        /// </summary>
        PaySysManagedAccount edit;
        /// <summary>
        /// Outcome of the last create call, shown by ResultView inside the popup.
        /// </summary>
        Result result;

        /// <summary>
        /// Lookup lists used as combo box data. systems, creds and clients are filled in
        /// OnParametersSetAsync, while curs is refilled by the System setter for the chosen system.
        /// </summary>
        List<PaySysInfo> systems;
        List<Currency> curs;
        List<PaySysCredsHead> creds;
        List<Client> clients;

        private PaySysInfo system;
        private PaySysInfo System
        {
            get { return system; }
            set
            {
                // Does nothing while there is no draft, or when the chosen system's ID already
                // matches the draft's PaySystemID. Re-picking the same system therefore keeps the
                // current currency and skips the reload.
                if (edit?.Account==null || edit.Account.PaySystemID == value.ID)
                    return;
                system = value;

                edit.Account.PaySystemID = value.ID;
                // A currency that already belongs to the new system is kept, and no reload
                // happens. For example, a currency with PaySystemID 5 survives switching the draft
                // to system 5.
                if (currency?.PaySystemID == value.ID)
                    return;
                // Otherwise the selection is cleared and the draft gets the UNKNOWN currency ID.
                // The draft never keeps a currency from the previous system.
                currency = null;
                edit.Account.CurrencyID = CurrencyIds.UNKNOWN;
                // The currency fetch runs on the thread pool so the setter returns at once. The
                // later render goes through InvokeAsync because StateHasChanged must run on the
                // renderer's context.
                Task.Run(async () =>
                {
                    // Reads PaySystemID from the draft when the task runs, which is normally the
                    // ID assigned just above.
                    var r = await repository.GetCurrencies(edit.Account.PaySystemID);
                    if (r.Success)
                    {
                        curs = r.Value;
                    }
                    else
                    {
                        // On failure the list is emptied, so no currency of the other system
                        // stays selectable.
                        curs = null;
                    }
                    await InvokeAsync(StateHasChanged);
                });
                // Renders right away, so the cleared currency shows while the new list is still
                // loading.
                StateHasChanged();
            }
        }

        private Currency currency;
        private Currency Currency
        {
            get { return currency; }
            set
            {
                // The backing field is updated even without a draft. Only with a draft are the
                // draft's CurrencyID and ExtInfo changed.
                currency = value;
                if (edit?.Account == null)
                    return;
                edit.Account.CurrencyID = currency.ID;
                // ExtInfo comes from the chosen currency's template, and its entries drive the
                // dynamic text boxes rendered by the loop near the end of the form.
                edit.Account.ExtInfo = value.AccountExtInfoTemplate;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Hand-written render tree. Each sequence number is a constant tied to its call site,
        /// which lets the renderer diff successive renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTemplate>(0);
            builder.AddComponentParameter(1, "TitleText", "Управляемые счета");
            // Header actions: the first two buttons navigate through repository.Go, and the third
            // opens the create popup.
            builder.AddAttribute(2, "Actions", (RenderFragment)(actions =>
            {
                actions.OpenComponent<DxButton>(3);
                actions.AddComponentParameter(4, "Text", "Корректировки");
                actions.AddComponentParameter(5, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => repository.Go("balanceadjustments")));
                actions.CloseComponent();

                actions.OpenComponent<DxButton>(7);
                actions.AddComponentParameter(8, "Text", "Учетки");
                actions.AddComponentParameter(9, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => repository.Go("creds")));
                actions.CloseComponent();

                actions.OpenComponent<DxButton>(11);
                actions.AddComponentParameter(12, "RenderStyle", ButtonRenderStyle.Success);
                actions.AddComponentParameter(13, "Text", "Создать");
                actions.AddComponentParameter(14, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, createOpen));
                actions.CloseComponent();
            }));
            builder.AddAttribute(15, "Content", (RenderFragment)(content =>
            {
                content.OpenComponent<ManagedAccountList>(16);
                // Captures the rendered ManagedAccountList instance into list.
                content.AddComponentReferenceCapture(17, value => list = (ManagedAccountList)value);
                content.CloseComponent();
            }));
            builder.CloseComponent();

            // The popup is a sibling of PageTemplate, not part of its content, and its visibility
            // is controlled only by createVisible.
            builder.OpenComponent<DxPopup>(19);
            builder.AddComponentParameter(20, "HeaderText", "Создание управляемого счета");
            builder.AddComponentParameter(21, "CssClass", "middle-popup");
            builder.AddComponentParameter(22, "ShowFooter", true);
            builder.AddComponentParameter(23, "Visible", createVisible);
            builder.AddComponentParameter(24, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => createVisible = value));
            builder.AddAttribute(25, "BodyContentTemplate", (RenderFragment<IPopupElementInfo>)(popupContext => body =>
            {
                // Before the first createOpen only the ResultView below is rendered.
                if (edit?.Account != null)
                {
                    body.OpenComponent<DxFormLayout>(26);
                    body.AddAttribute(27, "ChildContent", (RenderFragment)(form =>
                    {
                        form.OpenComponent<DxFormLayoutItem>(28);
                        form.AddComponentParameter(29, "Caption", "Платежка");
                        form.AddComponentParameter(30, "ColSpanMd", 12);
                        form.AddAttribute(31, "ChildContent", (RenderFragment<object>)(context => item =>
                        {
                            item.OpenComponent<DxComboBox<PaySysInfo, PaySysInfo>>(32);
                            item.AddComponentParameter(33, "Data", systems);
                            item.AddComponentParameter(34, "TextFieldName", "AdminName");
                            // Value and ValueChanged go through the System property rather than
                            // its field, so every pick runs the setter's cascade.
                            item.AddComponentParameter(35, "Value", System);
                            item.AddComponentParameter(36, "ValueChanged", EventCallback.Factory.Create<PaySysInfo>(this, value => System = value));
                            item.AddComponentParameter(37, "ValueExpression", (Expression<Func<PaySysInfo>>)(() => System));
                            item.CloseComponent();
                        }));
                        form.CloseComponent();

                        form.OpenComponent<DxFormLayoutItem>(39);
                        form.AddComponentParameter(40, "Caption", "Валюта");
                        form.AddComponentParameter(41, "ColSpanMd", 12);
                        form.AddAttribute(42, "ChildContent", (RenderFragment<object>)(context => item =>
                        {
                            item.OpenComponent<DxComboBox<Currency, Currency>>(43);
                            item.AddComponentParameter(44, "Data", curs);
                            item.AddComponentParameter(45, "TextFieldName", "AdminName");
                            // Bound through the Currency property, so a pick also updates the
                            // draft's CurrencyID and ExtInfo.
                            item.AddComponentParameter(46, "Value", Currency);
                            item.AddComponentParameter(47, "ValueChanged", EventCallback.Factory.Create<Currency>(this, value => Currency = value));
                            item.AddComponentParameter(48, "ValueExpression", (Expression<Func<Currency>>)(() => Currency));
                            item.CloseComponent();
                        }));
                        form.CloseComponent();

                        form.OpenComponent<DxFormLayoutItem>(50);
                        form.AddComponentParameter(51, "Caption", "Данные доступа");
                        form.AddComponentParameter(52, "ColSpanMd", 12);
                        form.AddAttribute(53, "ChildContent", (RenderFragment<object>)(context => item =>
                        {
                            // Items are PaySysCredsHead, but ValueFieldName makes the bound value
                            // the item's int ID, which is stored in edit.CredsID.
                            item.OpenComponent<DxComboBox<PaySysCredsHead, int>>(54);
                            item.AddComponentParameter(55, "Data", creds);
                            item.AddComponentParameter(56, "FilteringMode", DataGridFilteringMode.Contains);
                            item.AddComponentParameter(57, "TextFieldName", "Name");
                            item.AddComponentParameter(58, "ValueFieldName", "ID");
                            item.AddComponentParameter(59, "Value", edit.CredsID);
                            item.AddComponentParameter(60, "ValueChanged", EventCallback.Factory.Create<int>(this, value => edit.CredsID = value));
                            item.AddComponentParameter(61, "ValueExpression", (Expression<Func<int>>)(() => edit.CredsID));
                            item.CloseComponent();
                        }));
                        form.CloseComponent();

                        form.OpenComponent<DxFormLayoutItem>(63);
                        form.AddComponentParameter(64, "Caption", "Реквизит основной");
                        form.AddComponentParameter(65, "ColSpanMd", 12);
                        form.AddAttribute(66, "ChildContent", (RenderFragment<object>)(context => item =>
                        {
                            item.OpenComponent<DxTextBox>(67);
                            // Text boxes write each keystroke-committed value directly into the
                            // draft account.
                            item.AddComponentParameter(68, "Text", edit.Account.Record);
                            item.AddComponentParameter(69, "TextChanged", EventCallback.Factory.Create<string>(this, value => edit.Account.Record = value));
                            item.AddComponentParameter(70, "TextExpression", (Expression<Func<string>>)(() => edit.Account.Record));
                            item.CloseComponent();
                        }));
                        form.CloseComponent();

                        form.OpenComponent<DxFormLayoutItem>(72);
                        form.AddComponentParameter(73, "Caption", "Реквизит вторичный");
                        form.AddComponentParameter(74, "ColSpanMd", 12);
                        form.AddAttribute(75, "ChildContent", (RenderFragment<object>)(context => item =>
                        {
                            item.OpenComponent<DxTextBox>(76);
                            item.AddComponentParameter(77, "Text", edit.Account.SubRecord);
                            item.AddComponentParameter(78, "TextChanged", EventCallback.Factory.Create<string>(this, value => edit.Account.SubRecord = value));
                            item.AddComponentParameter(79, "TextExpression", (Expression<Func<string>>)(() => edit.Account.SubRecord));
                            item.CloseComponent();
                        }));
                        form.CloseComponent();

                        form.OpenComponent<DxFormLayoutItem>(81);
                        form.AddComponentParameter(82, "Caption", "Данные доступа");
                        form.AddComponentParameter(83, "ColSpanMd", 12);
                        form.AddAttribute(84, "ChildContent", (RenderFragment<object>)(context => item =>
                        {
                            // The value type is int?, so ClientID may be null. createOpen starts
                            // it at the first client's ID, or null when the client list is empty.
                            item.OpenComponent<DxComboBox<Client, int?>>(85);
                            item.AddComponentParameter(86, "Data", clients);
                            item.AddComponentParameter(87, "FilteringMode", DataGridFilteringMode.Contains);
                            item.AddComponentParameter(88, "TextFieldName", "Name");
                            item.AddComponentParameter(89, "ValueFieldName", "ID");
                            item.AddComponentParameter(90, "Value", edit.Account.ClientID);
                            item.AddComponentParameter(91, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => edit.Account.ClientID = value));
                            item.AddComponentParameter(92, "ValueExpression", (Expression<Func<int?>>)(() => edit.Account.ClientID));
                            item.CloseComponent();
                        }));
                        form.CloseComponent();

                        // One text box per extra-info entry. In C#, each foreach iteration has its
                        // own extinfo variable, so each TextChanged lambda updates its own entry.
                        // The fixed sequence numbers 93 to 100 repeat for every entry.
                        foreach (var extinfo in edit.Account.ExtInfo)
                        {
                            form.OpenComponent<DxFormLayoutItem>(93);
                            form.AddComponentParameter(94, "Caption", extinfo.Title);
                            form.AddComponentParameter(95, "ColSpanMd", 12);
                            form.AddAttribute(96, "ChildContent", (RenderFragment<object>)(context => item =>
                            {
                                item.OpenComponent<DxTextBox>(97);
                                item.AddComponentParameter(98, "Text", extinfo.Storage);
                                item.AddComponentParameter(99, "TextChanged", EventCallback.Factory.Create<string>(this, value => extinfo.Storage = value));
                                item.AddComponentParameter(100, "TextExpression", (Expression<Func<string>>)(() => extinfo.Storage));
                                item.CloseComponent();
                            }));
                            form.CloseComponent();
                        }
                    }));
                    body.CloseComponent();
                }
                // Rendered whether or not the form is shown, so an error stays visible below the
                // form.
                body.OpenComponent<ResultView>(101);
                body.AddComponentParameter(102, "Result", result);
                body.CloseComponent();
            }));
            builder.AddAttribute(103, "FooterContentTemplate", (RenderFragment<IPopupElementInfo>)(popupContext => footer =>
            {
                footer.OpenComponent<DxButton>(104);
                footer.AddComponentParameter(105, "RenderStyle", ButtonRenderStyle.Primary);
                footer.AddComponentParameter(106, "Text", "Создать");
                // The footer button submits the draft through create.
                footer.AddComponentParameter(107, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, create));
                footer.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override async Task OnParametersSetAsync()
        {
            // The base call runs first, then the lookups load in order on each parameter set.
            await base.OnParametersSetAsync();

            var r = await repository.GetPaySystems();
            // systems is replaced only on success, so a failed call leaves the earlier list in
            // place.
            if (r.Success)
            {
                systems = r.Value;
            }
            // GetCredNames and GetOwnClients return their lists directly, with no success flag,
            // and the lists are assigned as they are.
            creds = await repository.GetCredNames();

            clients = await repository.GetOwnClients();
        }

        private void createOpen()
        {
            // Assigns the backing fields rather than the properties, so opening the popup triggers
            // neither a currency reload nor an ExtInfo change.
            createVisible = true;
            system = null;
            currency = null;
            // The new draft starts authorized, with both InActive and OutActive true and an empty
            // ExtInfo list.
            edit = new PaySysManagedAccount()
            {
                Account = new PaySysAccount()
                {
                    Authorized = true,
                    ExtInfo = new(),
                    ClientID = clients.FirstOrDefault()?.ID
                },
                InActive = true,
                OutActive = true
            };
            // Re-renders so the popup appears with the fresh form.
            StateHasChanged();
        }

        /// <summary>
        /// Used as a click callback. Being async void, any exception is caught inside and turned
        /// into a Result rather than left to escape.
        /// </summary>
        private async void create()
        {
            try
            {
                var r = await repository.CreateManagedAccount(edit);
                if (r.Success)
                {
                    // On success, navigates to the new account's page using the ID returned by the
                    // repository. result is still stored after the navigation call.
                    repository.Go($"managedaccount/{r.Value.ID}");
                }
                result = r;
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                // The exception is wrapped in a Result so ResultView displays it the same way as a
                // failed call.
                result = new Result(ex);
                await InvokeAsync(StateHasChanged);
            }
        }

        public void Dispose()
        {
            // The null check covers disposal before the list was ever rendered and captured.
            list?.Dispose();
        }

    }
}
