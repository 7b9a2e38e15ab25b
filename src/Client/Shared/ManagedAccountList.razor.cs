/*
 * Shows a refreshing, paged table of managed payment-system accounts and opens an account's page
 * when a row is picked. TableTemplate draws the rows and keeps the paging, ordering and filter
 * settings. Those settings are read from and written back to LocalStorage.ManagedAccounts through
 * getStore and setStore. The table reference is captured once it renders. Refresh sends
 * table.Settings to the repository and puts the returned rows into the table. Refresh runs when
 * the settings change and through a PageRefresh started in OnInitialized, which Dispose stops.
 */
using manager.client.Templates;
using Microsoft.AspNetCore.Components;
using shared;
using shared.PFST;

namespace manager.client.Shared;

public class ManagedAccountList : ComponentBase,IDisposable
{
    /// <summary>
    /// Set by the reference capture at the end of BuildRenderTree, so it stays null until the table
    /// has rendered once; Refresh checks for that.
    /// </summary>
    private TableTemplate<PaySysManagedAccount> table { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<TableTemplate<PaySysManagedAccount>>(0);
        __builder.AddComponentParameter(1, "Id", "ManagedAccountListTable");
        // GetStore and SetStore keep the table's state in LocalStorage, so paging, ordering and
        // filters are restored the next time the list is shown.
        __builder.AddComponentParameter(2, "GetStore", getStore);
        __builder.AddComponentParameter(3, "SetStore", setStore);
        __builder.AddComponentParameter(4, "SelectedLine", onSelect);
        // Each change of paging, ordering or filtering reloads the rows from the repository with
        // the new settings.
        __builder.AddComponentParameter(5, "SettingsChanged", Refresh);
        __builder.AddComponentParameter(6, "Paged", true);
        __builder.AddComponentParameter(7, "PageSizes", "10,25,100");
        __builder.AddComponentParameter(8, "PageFrameSize", 9);
        // The header has two rows. Cells with rowspan 2 fill both rows. The others (balance,
        // activity counts, limit) get their second-line captions in the next row, which gives ten
        // data columns in all.
        __builder.AddAttribute(9, "Head", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
        {
            __builder2.OpenElement(10, "tr");
            __builder2.AddAttribute(11, "class", "table-sm text-muted small align-middle");
            __builder2.AddMarkupContent(12, "<th rowspan=\"2\">ID</th>\n            ");
            __builder2.OpenComponent<ColumnTemplate>(13);
            __builder2.AddComponentParameter(14, "RowSpan", "2");
            __builder2.AddComponentParameter(15, "Name", "LastUsing");
            __builder2.AddComponentParameter(16, "Header", "Использовался");
            __builder2.AddComponentParameter(17, "Ordering", true);
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(18, "\n            ");
            __builder2.OpenComponent<ColumnTemplate>(19);
            __builder2.AddComponentParameter(20, "RowSpan", "2");
            // Sorted by the payment system's SmallName, ascending at first. The filter lists
            // PaySystem entities shown by AdminName and matches their ID against the row's
            // PaySystemID.
            __builder2.AddComponentParameter(21, "Name", "PaySystem");
            __builder2.AddComponentParameter(22, "Header", "Платежная система");
            __builder2.AddComponentParameter(23, "Ordering", true);
            __builder2.AddComponentParameter(24, "OrderField", "SmallName");
            __builder2.AddComponentParameter(25, "Direction", OrderDirection.Asc);
            __builder2.AddComponentParameter(26, "Filtering", true);
            __builder2.AddComponentParameter(27, "FilterType", FilterTypes.Entity);
            __builder2.AddComponentParameter(28, "FilterColumnLink", "PaySystemID");
            __builder2.AddComponentParameter(29, "FilterFieldName", "AdminName");
            __builder2.AddComponentParameter(30, "FilterFieldValue", "ID");
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(31, "\n            ");
            __builder2.AddMarkupContent(32, "<th rowspan=\"2\">Счёт</th>\n            ");
            __builder2.AddMarkupContent(33, "<th>Баланс</th>\n            ");
            __builder2.AddMarkupContent(34, "<th rowspan=\"2\">Активность</th>\n            ");
            __builder2.AddMarkupContent(35, "<th>Приёмов</th>\n            ");
            __builder2.AddMarkupContent(36, "<th>Отправок</th>\n            ");
            __builder2.AddMarkupContent(37, "<th>Лимит операций</th>\n            ");
            __builder2.AddMarkupContent(38, "<th>Лимит обновится</th>");
            __builder2.CloseElement();
            __builder2.AddMarkupContent(39, "\n        ");
            // These five cells sit under the five first-row headers that have no rowspan, in the
            // same order.
            __builder2.AddMarkupContent(40, "<tr class=\"table-sm text-muted small align-middle\"><th>Свободно / Заблокировано</th>\n            <th>Максимум</th>\n            <th>Максимум</th>\n            <th>Остаток лимита</th>\n            <th>Тип период обновления</th></tr>");
        }
        ));
        // Shown while there are no rows yet. The colspan of 10 matches the ten columns, so the
        // Loading indicator spans the whole table.
        __builder.AddAttribute(41, "EmptyLine", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
        {
            __builder2.OpenElement(42, "td");
            __builder2.AddAttribute(43, "colspan", "10");
            __builder2.OpenComponent<Loading>(44);
            __builder2.CloseComponent();
            __builder2.CloseElement();
        }
        ));
        // Renders one account as ten cells in the header's column order. Each cell stacks two
        // values separated by a line break.
        __builder.AddAttribute(45, "SimpleLine", (Microsoft.AspNetCore.Components.RenderFragment<PaySysManagedAccount>)((account) => (__builder2) => {
            __builder2.OpenElement(46, "td");
            __builder2.AddContent(47, account.ID);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(48, "\n        ");
            __builder2.OpenElement(49, "td");
            __builder2.AddContent(50, XDateTime.View(account.LastUsing,null));
            __builder2.AddMarkupContent(51, "<br>\n            ");
            __builder2.OpenComponent<TagsList>(52);
            __builder2.AddComponentParameter(53, "Tags", account.Tags);
            __builder2.AddComponentParameter(54, "Short", true);
            __builder2.CloseComponent();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(55, "\n        ");
            __builder2.OpenElement(56, "td");
            __builder2.AddContent(57, account.PaySystem.AdminName);
            __builder2.AddMarkupContent(58, "<br>");
            __builder2.AddContent(59, account.Currency.AdminName);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(60, "\n        ");
            __builder2.OpenElement(61, "td");
            __builder2.AddContent(62, account.Name);
            __builder2.AddMarkupContent(63, "<br>");
            // Account may be absent, in which case only the name is shown in this cell.
            __builder2.AddContent(64, account.Account?.Record);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(65, "\n        ");
            __builder2.OpenElement(66, "td");
            __builder2.AddAttribute(67, "class", "sum");
            // The first line shows the operative balance, and the second shows free / blocked,
            // with the flag passed to MoneyHtml set to false for those two.
            __builder2.AddContent(68, MoneyHtml.Html(account.Operative, MoneyFormatVariants.Pay, true));
            __builder2.AddMarkupContent(69, "<br>");
            __builder2.AddContent(70, MoneyHtml.Html(account.Free, MoneyFormatVariants.Pay, false));
            __builder2.AddContent(71, " / ");
            __builder2.AddContent(72, MoneyHtml.Html(account.Blocked, MoneyFormatVariants.Pay, false));
            __builder2.CloseElement();
            __builder2.AddMarkupContent(73, "\n        ");
            // The eight flags are disabled checkboxes, so they only display state. The first line
            // holds the four receiving flags and the second line the four sending flags, each with
            // a title naming it.
            __builder2.OpenElement(74, "td");
            __builder2.OpenElement(75, "input");
            __builder2.AddAttribute(76, "type", "checkbox");
            __builder2.AddAttribute(77, "title", "Приём");
            __builder2.AddAttribute(78, "checked", account.InActive);
            __builder2.AddAttribute(79, "disabled");
            __builder2.CloseElement();
            __builder2.AddMarkupContent(80, "\n            ");
            __builder2.OpenElement(81, "input");
            __builder2.AddAttribute(82, "type", "checkbox");
            __builder2.AddAttribute(83, "title", "Приём настройка");
            __builder2.AddAttribute(84, "checked", account.InActiveAdmin);
            __builder2.AddAttribute(85, "disabled");
            __builder2.CloseElement();
            __builder2.AddMarkupContent(86, "\n            ");
            __builder2.OpenElement(87, "input");
            __builder2.AddAttribute(88, "type", "checkbox");
            __builder2.AddAttribute(89, "title", "Загрузка операций и баланса");
            __builder2.AddAttribute(90, "checked", account.Checking);
            __builder2.AddAttribute(91, "disabled");
            __builder2.CloseElement();
            __builder2.AddMarkupContent(92, "\n            ");
            __builder2.OpenElement(93, "input");
            __builder2.AddAttribute(94, "type", "checkbox");
            __builder2.AddAttribute(95, "title", "Учет в резерве получение");
            __builder2.AddAttribute(96, "checked", account.BuyReserveUse);
            __builder2.AddAttribute(97, "disabled");
            __builder2.CloseElement();
            __builder2.AddMarkupContent(98, "\n            <br>\n            ");
            __builder2.OpenElement(99, "input");
            __builder2.AddAttribute(100, "type", "checkbox");
            __builder2.AddAttribute(101, "title", "Отправка");
            __builder2.AddAttribute(102, "checked", account.OutActive);
            __builder2.AddAttribute(103, "disabled");
            __builder2.CloseElement();
            __builder2.AddMarkupContent(104, "\n            ");
            __builder2.OpenElement(105, "input");
            __builder2.AddAttribute(106, "type", "checkbox");
            __builder2.AddAttribute(107, "title", "Отправка настройка");
            __builder2.AddAttribute(108, "checked", account.OutActiveAdmin);
            __builder2.AddAttribute(109, "disabled");
            __builder2.CloseElement();
            __builder2.AddMarkupContent(110, "\n            ");
            __builder2.OpenElement(111, "input");
            __builder2.AddAttribute(112, "type", "checkbox");
            __builder2.AddAttribute(113, "title", "Возможны одновременные операции");
            __builder2.AddAttribute(114, "checked", account.InOutUsingCrossing);
            __builder2.AddAttribute(115, "disabled");
            __builder2.CloseElement();
            __builder2.AddMarkupContent(116, "\n            ");
            __builder2.OpenElement(117, "input");
            __builder2.AddAttribute(118, "type", "checkbox");
            __builder2.AddAttribute(119, "title", "Учет в резерве отправка");
            __builder2.AddAttribute(120, "checked", account.SellReserveUse);
            __builder2.AddAttribute(121, "disabled");
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(122, "\n        ");
            __builder2.OpenElement(123, "td");
            __builder2.AddContent(124, account.InUsingCount);
            __builder2.AddMarkupContent(125, "<br>");
            __builder2.AddContent(126, account.InUsingCountMax);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(127, "\n        ");
            __builder2.OpenElement(128, "td");
            __builder2.AddContent(129, account.OutUsingCount);
            __builder2.AddMarkupContent(130, "<br>");
            __builder2.AddContent(131, account.OutUsingCountMax);
            __builder2.CloseElement();
            // Only the first limit whose setting is not deleted is shown. A null Limits list is
            // treated like an empty one.
            AccountLimit? limit = account.Limits?.FirstOrDefault(l => !l.Setting.Deleted);
            if (limit == null)
            {
                // Two empty cells take the place of the two limit columns, so the row still has
                // ten cells.
                __builder2.AddMarkupContent(132, "<td></td>\n                <td></td>");
            }
            else
            {
                __builder2.OpenElement(133, "td");
                __builder2.AddAttribute(134, "class", "sum");
                // The limit amount and the remaining sum go through storage.DisplaySum with the
                // account's currency before formatting. The setting's amount is on top and the
                // remainder below.
                __builder2.AddContent(135, MoneyHtml.Html(storage.DisplaySum(limit.Setting.Amount, account.Currency), MoneyFormatVariants.Pay, true));
                __builder2.AddMarkupContent(136, "\n                    <br>");
                __builder2.AddContent(137, MoneyHtml.Html(storage.DisplaySum(limit.Remain, account.Currency), MoneyFormatVariants.Pay, true));
                __builder2.CloseElement();
                __builder2.AddMarkupContent(138, "\n                ");
                __builder2.OpenElement(139, "td");
                // Expiry is on top. Below it are the period count and period, then the limit type,
                // for example "1 Day / X".
                __builder2.AddContent(140, limit.Expired);
                __builder2.AddMarkupContent(141, "<br>");
                __builder2.AddContent(142, limit.Setting.PeriodCount);
                __builder2.AddContent(143, " ");
                __builder2.AddContent(144, limit.Setting.Period);
                __builder2.AddContent(145, " / ");
                __builder2.AddContent(146, limit.Setting.Type.ToString());
                __builder2.CloseElement();
            }
        }
        ));
        // Stores the rendered TableTemplate so Refresh can read its Settings and replace its rows.
        __builder.AddComponentReferenceCapture(147, (__value) => {
            this.table = (TableTemplate<PaySysManagedAccount>)__value;
        }
        );
        __builder.CloseComponent();
    }

    [Inject] private LocalStorage storage { get; set; }
    [Inject] private NavigationManager UriHelper { get; set; }
    [Inject] private IManagerRepository repository { get; set; }
    
    /// <summary>
    /// Created in OnInitialized and disposed with the component, so the reload stops when the list
    /// leaves the page.
    /// </summary>
    private PageRefresh refresher;

    public void Dispose() => refresher?.Dispose();

    protected override void OnInitialized()
    {
        // Starts reloading through Refresh with 5000 as its second argument. The first runs may
        // hit the null-table guard before the table has rendered.
        refresher = PageRefresh.Run(Refresh,5000);
    }

    /// <summary>
    /// The rows are replaced only when the repository answers with code 0. Any other code leaves
    /// the current rows as they are.
    /// </summary>
    public async Task Refresh()
    {
        try
        {
            // Returns while the table reference is not yet captured, because its Settings are
            // needed for the query.
            if (table is null) return;
            var r=await repository.GetManagedAccounts(table.Settings);
            if (r.Code == 0)
            {
                // Assigning Table replaces the page contents. StateHasChanged is needed because
                // the refresher may call this outside a UI event.
                table.Table = r.Value;
                StateHasChanged();
            }
        }
        catch (Exception e)
        {
            // Errors are written to the console and swallowed, so one failed load does not stop
            // later refreshes.
            Console.WriteLine("Table refresh error "+e.Message+e.StackTrace);
        }
    }
    
    /// <summary>
    /// Navigates to the chosen account's page, using its ID as the last path segment.
    /// </summary>
    private async Task onSelect(PaySysManagedAccount account)=>repository.Go($"managedaccount/{account.ID}");

    private void setStore(PFSTTable<PaySysManagedAccount> state) => storage.ManagedAccounts = state;

    private PFSTTable<PaySysManagedAccount> getStore() => storage.ManagedAccounts;
}
