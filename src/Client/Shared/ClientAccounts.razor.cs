/*
 * Shows a paged, sortable and filterable table of payment-system accounts for one client.
 * OnParametersSetAsync turns ClientID into a TreeFilter on ClientID, and refresh copies it into
 * the table settings, queries the repository and puts the result into the table. Refresh runs
 * after parameters are set and whenever the table reports changed settings. It does nothing unless
 * the cascaded tabs have "Счета" active and a filter exists. Switching or clearing the client
 * empties the current rows so the previous client's accounts are not left on screen.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using shared;
using templates;
using shared.PFST;
using QueryDesignerCore;

namespace manager.client.Shared
{
    public class ClientAccounts : ComponentBase, IDisposable
    {
        /// <summary>
        /// Parsed with int.Parse outside refresh's try, so a non-numeric value throws from
        /// OnParametersSetAsync.
        /// </summary>
        [Parameter] public string ClientID { get; set; }
        /// <summary>
        /// Read in refresh. If it is absent, the resulting exception is caught and only logged.
        /// </summary>
        [CascadingParameter]
        private manager.client.Templates.ITabsNode tabs { get; set; }

        /// <summary>
        /// Null means no client is chosen, and refresh then skips the query.
        /// </summary>
        private TreeFilter treeFilter = null;

        /// <summary>
        /// Null before the first render. A refresh at that point that passes the tab and filter
        /// checks fails on Settings and ends in the catch.
        /// </summary>
        private TableTemplate<PaySysAccount> accountsTable { get; set; }
        [Inject] private IManagerRepository repository { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            RenderFragment head = renderHead;
            RenderFragment emptyLine = renderEmptyLine;
            RenderFragment<PaySysAccount> simpleLine = line => row => renderLine(row, line);

            builder.OpenComponent<TableTemplate<PaySysAccount>>(0);
            builder.AddComponentParameter(1, "Id", "AccountListTable");
            builder.AddComponentParameter(2, "Class", "small");
            builder.AddComponentParameter(3, "TreeFilter", treeFilter);
            // The table calls refresh when the user changes paging, ordering or filters.
            builder.AddComponentParameter(4, "SettingsChanged", new Func<Task>(refresh));
            builder.AddComponentParameter(5, "Paged", true);
            builder.AddComponentParameter(6, "PageSizes", "20,50,100");
            builder.AddComponentParameter(7, "PageFrameSize", 3);
            builder.AddAttribute(8, "SimpleHead", head);
            // The colspan of 4 matches the four header cells, so the spinner spans the full width
            // while rows are missing.
            builder.AddAttribute(31, "EmptyLine", emptyLine);
            builder.AddAttribute(35, "SimpleLine", simpleLine);
            builder.AddComponentReferenceCapture(50, value => accountsTable = (TableTemplate<PaySysAccount>)value);
            builder.CloseComponent();
        }

        private void renderHead(RenderTreeBuilder builder)
        {
            // The header order must match the cell order in renderLine: link, number, payment
            // system, balance.
            builder.AddMarkupContent(9, "<th>ID</th>\n        ");

            builder.OpenComponent<ColumnTemplate>(10);
            builder.AddComponentParameter(11, "Name", "Record");
            builder.AddComponentParameter(12, "Header", "Номер");
            builder.AddComponentParameter(13, "Class", "no-spin id-col");
            builder.AddComponentParameter(14, "Ordering", true);
            // Rows start ordered by Record, descending.
            builder.AddComponentParameter(15, "Direction", OrderDirection.Desc);
            builder.AddComponentParameter(16, "Filtering", true);
            builder.AddComponentParameter(17, "FilterType", FilterTypes.Number);
            builder.CloseComponent();
            builder.AddMarkupContent(18, "\n        ");

            builder.OpenComponent<ColumnTemplate>(19);
            builder.AddComponentParameter(20, "Name", "PaySystem");
            builder.AddComponentParameter(21, "Header", "Платежка");
            builder.AddComponentParameter(22, "Ordering", true);
            builder.AddComponentParameter(23, "OrderField", "Name");
            builder.AddComponentParameter(24, "Filtering", true);
            builder.AddComponentParameter(25, "FilterType", FilterTypes.Select);
            builder.AddComponentParameter(26, "FilterColumnLink", "PaySystemID");
            builder.AddComponentParameter(27, "FilterFieldName", "Name");
            builder.AddComponentParameter(28, "FilterFieldValue", "ID");
            builder.CloseComponent();
            builder.AddMarkupContent(29, "\n        ");

            builder.AddMarkupContent(30, "<th>Баланс</th>");
        }

        private void renderEmptyLine(RenderTreeBuilder builder)
        {
            builder.OpenElement(32, "td");
            builder.AddAttribute(33, "colspan", "4");
            builder.OpenComponent<Loading>(34);
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void renderLine(RenderTreeBuilder builder, PaySysAccount line)
        {
            builder.OpenElement(36, "td");
            // The first cell links to the account with its ID in brackets, for example ID 15 shows
            // "[15]".
            builder.AddContent(37, ObjectLinkExt.HLink(line.Link, $"[{line.ID}]"));
            builder.CloseElement();
            builder.AddMarkupContent(38, "\n        ");

            builder.OpenElement(39, "td");
            builder.AddContent(40, line.Record);
            builder.CloseElement();
            builder.AddMarkupContent(41, "\n        ");

            builder.OpenElement(42, "td");
            // A missing payment system or currency leaves that name empty on either side of " - ".
            builder.AddContent(43, line.PaySystem?.Name);
            builder.AddContent(44, " - ");
            builder.AddContent(45, line.Currency?.Name);
            builder.CloseElement();
            builder.AddMarkupContent(46, "\n        ");

            builder.OpenElement(47, "td");
            builder.AddAttribute(48, "class", "sum");
            // Only the first balance is shown. The cell is empty when the list is null or empty,
            // and a null first entry shows 0 in the account currency.
            if (line.ClientBalances?.Count > 0)
                builder.AddContent(49, MoneyHtml.Html(new Money(line.ClientBalances[0]?.Value ?? 0m, line.Currency), MoneyFormatVariants.Pay, true));
            builder.CloseElement();
        }

        public void Dispose()
        {
        }
        protected override async Task OnParametersSetAsync()
        {
            if (!string.IsNullOrWhiteSpace(ClientID))
            {
                // The filter value and ClientID are compared as strings, so rows are cleared only
                // on a real switch. For example, a filter value of 5 with ClientID "7" clears
                // them, and "5" keeps them.
                if ((treeFilter?.Value?.ToString() ?? "") != ClientID)
                    if (accountsTable?.Table?.Rows is not null)
                        accountsTable.Table.Rows = null;

                // The filter is rebuilt on every parameter set, even for the same client.
                treeFilter = new TreeFilter { Field = "ClientID", FilterType = WhereFilterType.Equal, Value = int.Parse(ClientID) };
            }
            else
            {
                treeFilter = null;
                if (accountsTable?.Table?.Rows is not null)
                    accountsTable.Table.Rows = null;
            }
            // Always called, and refresh itself decides whether to query.
            await refresh();
        }
        private async Task refresh()
        {
            try
            {
                // Only the accounts tab triggers a request, so hidden tabs cause no queries.
                if (tabs.Active.GetTitle() != "Счета")
                    return;
                if (treeFilter is null)
                    return;

                // Copying the filter into the table settings keeps paging and sorting requests
                // limited to this client.
                accountsTable.Settings.TreeFilter = treeFilter;
                var ans = await repository.ClientAccounts(accountsTable.Settings);
                // A non-zero code keeps the table's current contents.
                if (ans.Code != 0)
                    return;

                accountsTable.Table = ans.Value;
            }
            catch(Exception e)
            {
                // Errors are written to the console and not rethrown, so the table simply stays as
                // it was.
                Console.WriteLine("Accounts refresh error " + e.Message);
            }
        }
    }
}
