/*
 * Shows a paged, sortable and filterable table of blacklist records, where each row links to the
 * record and to the client, exchange and accounts it refers to. The table component holds the
 * current paging, ordering and filter settings. refresh sends those settings to the repository and
 * puts the returned page back into the table. refresh runs on a timer started in OnInitialized and
 * whenever the table reports a settings change, and the timer is disposed together with the page.
 * The table's state is saved to and read from local storage through the GetStore/SetStore
 * delegates, and the New button opens the record page without an ID.
 */
using System;
using System.Threading.Tasks;
using manager.client.Shared;
using Microsoft.AspNetCore.Components;
using shared;
using shared.PFST;

namespace manager.client.Pages
{


    [Route("/blacklist")]
    public class BlackListPage : Microsoft.AspNetCore.Components.ComponentBase, IDisposable
    {
        /// <summary>
        /// Used only by openCreate to move to the record page.
        /// </summary>
        [Inject] NavigationManager UriHelper { get; set; }
        /// <summary>
        /// Holds the table's saved state between visits, through GetBlacklist and SetBlacklist.
        /// </summary>
        [Inject] LocalStorage storage { get; set; }

        [Inject] IManagerRepository repository { get; set; }

        /// <summary>
        /// Filled by the reference capture during render. refresh reads its Settings and writes the
        /// loaded page into its Table.
        /// </summary>
        TableTemplate<BlackList> BlacklistTable { get; set; }

        /// <summary>
        /// Created in OnInitialized and disposed in Dispose.
        /// </summary>
        Templates.PageRefresh refresher;

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<global::manager.client.Templates.PageTemplate>(0);
            __builder.AddComponentParameter(1, "TitleText", "Черный список");
            __builder.AddAttribute(2, "Actions", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.OpenElement(3, "button");
                __builder2.AddAttribute(4, "class", "btn btn-primary");
                __builder2.AddAttribute(5, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
                openCreate));
                __builder2.AddMarkupContent(6, "Новый");
                __builder2.CloseElement();
            }
            ));
            __builder.AddAttribute(7, "Content", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.OpenComponent<TableTemplate<BlackList>>(8);
                __builder2.AddComponentParameter(9, "Id", "BlackListTable");
                // GetStore and SetStore let the table read and save its own state through
                // LocalStorage instead of keeping it only in memory.
                __builder2.AddComponentParameter(10, "GetStore", new Func<PFSTTable<BlackList>>(GetBlacklist));
                __builder2.AddComponentParameter(11, "SetStore", new Action<PFSTTable<BlackList>>(SetBlacklist));
                // Any change of ordering, filter or page reloads the data at once, without waiting
                // for the timer.
                __builder2.AddComponentParameter(12, "SettingsChanged", new Func<Task>(refresh));
                __builder2.AddComponentParameter(13, "Paged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                // Comma-separated page-size choices offered by the table.
                __builder2.AddComponentParameter(14, "PageSizes", "15,30,100");
                __builder2.AddComponentParameter(15, "PageFrameSize", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(15));
                __builder2.AddAttribute(16, "SimpleHead", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<ColumnTemplate>(17);
                    __builder3.AddComponentParameter(18, "Name", "ID");
                    __builder3.AddComponentParameter(19, "Header", "ID");
                    __builder3.AddComponentParameter(20, "Ordering", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(21, "\n                ");
                    __builder3.OpenComponent<ColumnTemplate>(22);
                    __builder3.AddComponentParameter(23, "Name", "Stamp");
                    __builder3.AddComponentParameter(24, "Header", "Время");
                    __builder3.AddComponentParameter(25, "Ordering", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                    __builder3.AddComponentParameter(26, "Direction", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<OrderDirection>(OrderDirection.Desc));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(27, "\n                ");
                    __builder3.OpenComponent<ColumnTemplate>(28);
                    __builder3.AddComponentParameter(29, "Name", "Client");
                    __builder3.AddComponentParameter(30, "Header", "Клиент");
                    __builder3.AddComponentParameter(31, "Filtering", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                    // The Client filter is a select. It passes ClientID as the linked column and
                    // Name/ID as the option field names, and the Manager column below uses the
                    // same pattern with ManagerID.
                    __builder3.AddComponentParameter(32, "FilterType", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<FilterTypes>(FilterTypes.Select));
                    __builder3.AddComponentParameter(33, "FilterColumnLink", "ClientID");
                    __builder3.AddComponentParameter(34, "FilterFieldName", "Name");
                    __builder3.AddComponentParameter(35, "FilterFieldValue", "ID");
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(36, "\n                ");
                    // IP and exchange are plain header cells, so those two columns offer no
                    // ordering or filtering.
                    __builder3.AddMarkupContent(37, "<th>IP</th>\n                ");
                    __builder3.AddMarkupContent(38, "<th>Обмен</th>\n                ");
                    __builder3.OpenComponent<ColumnTemplate>(39);
                    // The column name is a nested path, Account.Record, rather than a top-level
                    // field.
                    __builder3.AddComponentParameter(40, "Name", "Account.Record");
                    __builder3.AddComponentParameter(41, "Header", "Счет");
                    __builder3.AddComponentParameter(42, "Class", "no-spin id-col");
                    __builder3.AddComponentParameter(43, "Ordering", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                    __builder3.AddComponentParameter(44, "Filtering", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                    __builder3.AddComponentParameter(45, "FilterType", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<FilterTypes>(FilterTypes.Text));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(46, "\n                ");
                    __builder3.OpenComponent<ColumnTemplate>(47);
                    __builder3.AddComponentParameter(48, "Name", "Contact");
                    __builder3.AddComponentParameter(49, "Header", "Контакт");
                    __builder3.AddComponentParameter(50, "Class", "no-spin id-col");
                    __builder3.AddComponentParameter(51, "Ordering", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                    __builder3.AddComponentParameter(52, "Filtering", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                    __builder3.AddComponentParameter(53, "FilterType", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<FilterTypes>(FilterTypes.Text));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(54, "\n                ");
                    __builder3.OpenComponent<ColumnTemplate>(55);
                    __builder3.AddComponentParameter(56, "Name", "Manager");
                    __builder3.AddComponentParameter(57, "Header", "Оператор");
                    __builder3.AddComponentParameter(58, "Filtering", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                    __builder3.AddComponentParameter(59, "FilterType", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<FilterTypes>(FilterTypes.Select));
                    __builder3.AddComponentParameter(60, "FilterColumnLink", "ManagerID");
                    __builder3.AddComponentParameter(61, "FilterFieldName", "Name");
                    __builder3.AddComponentParameter(62, "FilterFieldValue", "ID");
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(63, "\n                ");
                    __builder3.OpenComponent<ColumnTemplate>(64);
                    __builder3.AddComponentParameter(65, "Name", "Count");
                    __builder3.AddComponentParameter(66, "Header", "##");
                    __builder3.AddComponentParameter(67, "Ordering", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                    __builder3.CloseComponent();
                }
                ));
                // colspan 9 matches the nine header cells above. If a column is added or removed,
                // this number must change to keep the Loading placeholder spanning the whole row.
                __builder2.AddAttribute(68, "EmptyLine", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    __builder3.OpenElement(69, "td");
                    __builder3.AddAttribute(70, "colspan", "9");
                    __builder3.OpenComponent<Loading>(71);
                    __builder3.CloseComponent();
                    __builder3.CloseElement();
                }
                ));
                // Row cells are emitted in the same order as the header cells. Any change to one
                // side must be mirrored on the other, or values will sit under the wrong headings.
                __builder2.AddAttribute(72, "SimpleLine", (Microsoft.AspNetCore.Components.RenderFragment<BlackList>)((item) => (__builder3) =>
                {
                    __builder3.OpenElement(73, "td");
                    __builder3.OpenElement(74, "a");
                    // Existing records open at blacklistrecord/{ID}, whereas openCreate goes to
                    // the same page with no ID.
                    __builder3.AddAttribute(75, "href", "blacklistrecord/" + item.ID.ToString());
                    __builder3.AddContent(76, "[");
                    __builder3.AddContent(77, item.ID);
                    __builder3.AddContent(78, "]");
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(79, "\n                ");
                    __builder3.OpenElement(80, "td");
                    __builder3.OpenElement(81, "span");
                    __builder3.AddContent(82, XDateTime.View(item.Stamp, null));
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(83, "\n                ");
                    __builder3.OpenElement(84, "td");
                    // A record without a client leaves the cell empty. A client with a blank name
                    // is shown by ID instead, so a client with Name "" and ID 42 renders as
                    // "[42]".
                    if (item.Client != null)
                    {
                        __builder3.OpenElement(85, "span");
                        __builder3.AddContent(86, ObjectLinkExt.HLink(item.Client.Link, "[" + (string.IsNullOrWhiteSpace(item.Client.Name) ? item.Client.ID.ToString() : item.Client.Name) + "]"));
                        __builder3.CloseElement();
                    }
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(87, "\n                ");
                    __builder3.OpenElement(88, "td");
                    __builder3.AddContent(89, item.IPAddr);
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(90, "\n                ");
                    __builder3.OpenElement(91, "td");
                    if (item.Exchange != null)
                    {
                        // The exchange is shown by its PublicID rather than its internal ID.
                        __builder3.AddContent(92, ObjectLinkExt.HLink(item.Exchange.Link, $"[{item.Exchange.PublicID}]"));
                    }
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(93, "\n                ");
                    __builder3.OpenElement(94, "td");
                    // Account and SourceAccount are checked separately, so when both are set their
                    // two links appear side by side in the same cell.
                    if (item.Account != null)
                    {
                        __builder3.AddContent(95, ObjectLinkExt.HLink(item.Account.Link, "[" + item.Account.Record + "]"));
                    }
                    if (item.SourceAccount != null)
                    {
                        __builder3.AddContent(96, ObjectLinkExt.HLink(item.SourceAccount.Link, "[" + item.SourceAccount.Record + "]"));
                    }
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(97, "\n                ");
                    __builder3.OpenElement(98, "td");
                    __builder3.AddContent(99, item.Contact);
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(100, "\n                ");
                    __builder3.OpenElement(101, "td");
                    // A missing manager renders an empty cell because of the null-conditional
                    // access.
                    __builder3.AddContent(102, item.Manager?.Name);
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(103, "\n                ");
                    __builder3.OpenElement(104, "td");
                    __builder3.AddContent(105, item.Count);
                    __builder3.CloseElement();
                }
                ));
                __builder2.AddComponentReferenceCapture(106, (__value) =>
                {
                    BlacklistTable = (TableTemplate<BlackList>)__value;
                }
                );
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
        }

        /// <summary>
        /// Stops the periodic reload when the page goes away.
        /// </summary>
        public void Dispose()
        {
            refresher?.Dispose();
        }


        protected override void OnInitialized()
        {
            // Reloads every 10000 ms, that is every 10 seconds, for as long as the page is open.
            refresher = new Templates.PageRefresh(refresh, 10000);
            refresher.Start();
        }

        /// <summary>
        /// Loads one page of records using the table's current settings. A nonzero result code
        /// keeps the previous rows but still triggers a re-render, and an exception is serialized
        /// to JSON and written to the console.
        /// </summary>
        protected async Task refresh()
        {
            try
            {
                // BlacklistTable is set only after the first render, so this depends on the table
                // having rendered before the first timer tick.
                var loadResult = await repository.GetBlackList(BlacklistTable.Settings);
                if (loadResult.Code == 0)
                    BlacklistTable.Table = loadResult.Value;
                StateHasChanged();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Load blacklist error " + Newtonsoft.Json.JsonConvert.SerializeObject(ex));
            }

        }

        async Task openCreate()
        {
                // Passing false keeps this a client-side navigation with no full page reload.
                UriHelper.NavigateTo($"/blacklistrecord", false);
        
        }
        /// <summary>
        /// Called by the table, through SetStore, to save its state.
        /// </summary>
        public void SetBlacklist(PFSTTable<BlackList> list)
        {
            storage.BlackList = list;
        }
        /// <summary>
        /// Called by the table, through GetStore, to restore its saved state.
        /// </summary>
        public PFSTTable<BlackList> GetBlacklist()
        {
            return storage.BlackList;
        }
    }
}
