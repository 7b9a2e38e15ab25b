/*
 * Shows one client's details and related lists on a page whose route supplies the client id as
 * text. OnInitialized hands refresh to PageRefresh.Run, and refresh fetches the client from the
 * repository into the Client field. Until Client is set, the left card shows only a Loading
 * component. The right column has four tabs. Two of them receive the raw id. The other two receive
 * Client with a callback that overwrites it, so those tabs and refresh both write the same field.
 * The selected tab title is written to local storage on each switch and read back once, shortly
 * after start, to reselect it.
 */
using manager.client.Templates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace manager.client.Pages;
[Route("/client/{id}")]
public class ClientPage : ComponentBase, IDisposable {
    /// <summary>
    /// Handle returned by PageRefresh.Run in OnInitialized; it is kept so that Dispose can release
    /// it when the page is torn down.
    /// </summary>
    PageRefresh refresher;
    [Parameter]
    public string id { get; set; }
    /// <summary>
    /// Null until the first successful refresh, and while it is null the card renders only the
    /// Loading component. The balance-history and referrals tabs can also replace it through their
    /// ClientChanged callbacks.
    /// </summary>
    shared.Client Client { get; set; }
    [Inject]
    LocalStorage storage { get; set; }
    [Inject]
    IManagerRepository repository { get; set; }
    /// <summary>
    /// Set by the reference capture on the TabsNode during rendering, so it is null until the first
    /// render has run. OnInitializedAsync checks for that before selecting a tab.
    /// </summary>
    private TabsNode tabs;

    /// <summary>
    /// Each Open/Add call carries a sequence number fixed to its place in the source. The renderer
    /// diffs successive renders by these numbers, so a block inside an if keeps its own numbers
    /// whether or not it is emitted, and the numbers must stay constant rather than be computed.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenComponent<PageTemplate>(0);
        // Null-conditional access lets the title render with an empty id and name while Client is
        // still loading.
        builder.AddAttribute(1, "TitleText", $"Информация о клиенте {Client?.ID} {Client?.Name}");
        builder.AddAttribute(2, "Content", (RenderFragment)((builder2) => {
            builder2.OpenElement(3, "div");
            builder2.AddAttribute(4, "class", "row");
            builder2.OpenElement(5, "div");
            builder2.AddAttribute(6, "class", "col-sm-6");
            builder2.OpenElement(7, "div");
            builder2.AddAttribute(8, "class", "card");
            builder2.OpenElement(9, "div");
            builder2.AddAttribute(10, "class", "card-body");
            // Client stays null until refresh succeeds, and it stays null for good if every
            // refresh fails, for example when id cannot be parsed.
            if(Client == null) {
                builder2.OpenComponent<manager.client.Shared.Loading>(11);
                builder2.CloseComponent();
            } else {
                // The first item holds the name, id and service flag, and the second holds
                // creation time, exchange total and referral. Optional items for the linked user
                // and for contacts follow.
                builder2.OpenElement(12, "ul");
                builder2.AddAttribute(13, "class", "list-group list-group-flush");
                builder2.OpenElement(14, "li");
                builder2.AddAttribute(15, "class", "list-group-item d-flex justify-content-between lh-condensed");
                builder2.OpenElement(16, "div");
                builder2.AddMarkupContent(17, "<div class=\"text-muted\">Имя</div>\n                                        ");
                builder2.OpenElement(18, "div");
                builder2.AddContent(19, Client.Name);
                builder2.CloseElement();
                builder2.CloseElement();
                builder2.AddMarkupContent(20, "\n                                    ");
                builder2.OpenElement(21, "div");
                builder2.AddMarkupContent(22, "<div class=\"text-muted\">Идентификатор</div>\n                                        ");
                builder2.OpenElement(23, "div");
                builder2.AddContent(24, Client.ID);
                builder2.CloseElement();
                builder2.CloseElement();
                builder2.AddMarkupContent(25, "\n                                    ");
                builder2.OpenElement(26, "div");
                builder2.AddMarkupContent(27, "<div class=\"text-muted\">Служебный</div>\n                                        ");
                builder2.OpenElement(28, "div");
                builder2.OpenElement(29, "input");
                builder2.AddAttribute(30, "type", "checkbox");
                // This checkbox and the ones below are disabled, so they only display boolean
                // flags and never change the client.
                builder2.AddAttribute(31, "checked", Client.Own);
                builder2.AddAttribute(32, "disabled", "disabled");
                builder2.CloseElement();
                builder2.CloseElement();
                builder2.CloseElement();
                // Closes the first list item; the CloseElement calls just above end the value div
                // and then the wrapping div.
                builder2.CloseElement();
                builder2.AddMarkupContent(33, "\n                                ");
                builder2.OpenElement(34, "li");
                builder2.AddAttribute(35, "class", "list-group-item d-flex justify-content-between lh-condensed");
                builder2.OpenElement(36, "div");
                builder2.AddMarkupContent(37, "<div class=\"text-muted\">Время создания</div>\n                                        ");
                builder2.OpenElement(38, "div");
                builder2.AddContent(39, Client.Created.ToString("HH:mm:ss dd-MM-yy"));
                builder2.CloseElement();
                builder2.CloseElement();
                builder2.AddMarkupContent(40, "\n                                    ");
                builder2.OpenElement(41, "div");
                builder2.AddMarkupContent(42, "<div class=\"text-muted\">Сумма обменов</div>\n                                        ");
                // The raw exchange volume is paired with the base currency from stored settings
                // and formatted by MoneyHtml with the Pay variant. No currency conversion happens
                // here.
                builder2.AddContent(43, MoneyHtml.Html(new shared.Money(Client.ExchangesVolume, storage.Settings.BaseCurrency), MoneyFormatVariants.Pay, true));
                builder2.CloseElement();
                builder2.AddMarkupContent(44, "\n                                    ");
                builder2.OpenElement(45, "div");
                builder2.AddMarkupContent(46, "<div class=\"text-muted\">Партнерка</div>");
                // Without a referral the label is rendered with no value. With one, two links are
                // shown, one for the referral and one for its owner, and each falls back to empty
                // text when its name is null.
                if(Client.Referral != null) {
                    builder2.OpenElement(47, "div");
                    builder2.AddContent(48, ObjectLinkExt.HLink(Client.Referral.Link, Client.Referral.Name ?? ""));
                    builder2.AddMarkupContent(49, "\n                                                ");
                    builder2.AddContent(50, ObjectLinkExt.HLink(Client.Referral.Owner.Link, Client.Referral.Owner.Name ?? ""));
                    builder2.CloseElement();
                }
                builder2.CloseElement();
                builder2.CloseElement();
                // Account details appear only when the client is linked to a user: user name,
                // email, phone, failed sign-in count, lockout and two-factor flags.
                if(Client.User != null) {
                    builder2.OpenElement(51, "li");
                    builder2.AddAttribute(52, "class", "list-group-item d-flex justify-content-between lh-condensed");
                    builder2.OpenElement(53, "div");
                    builder2.AddMarkupContent(54, "<div class=\"text-muted\">Пользователь</div>\n                                            ");
                    builder2.OpenElement(55, "div");
                    builder2.AddContent(56, Client.User.UserName);
                    builder2.CloseElement();
                    builder2.CloseElement();
                    builder2.AddMarkupContent(57, "\n                                        ");
                    builder2.OpenElement(58, "div");
                    builder2.AddMarkupContent(59, "<div class=\"text-muted\">Email</div>\n                                            ");
                    builder2.OpenElement(60, "div");
                    // A blank or whitespace-only email renders an empty cell with no confirmation
                    // checkbox; otherwise the checkbox shows whether the email is confirmed. The
                    // phone number below follows the same rule.
                    if(!string.IsNullOrWhiteSpace(Client.User.Email)) {
                        builder2.AddContent(61, Client.User.Email);
                        builder2.OpenElement(62, "input");
                        builder2.AddAttribute(63, "type", "checkbox");
                        builder2.AddAttribute(64, "checked", Client.User.EmailConfirmed);
                        builder2.AddAttribute(65, "disabled", "disabled");
                        builder2.CloseElement();
                    }
                    builder2.CloseElement();
                    builder2.CloseElement();
                    builder2.CloseElement();
                    builder2.AddMarkupContent(66, "\n                                    ");
                    builder2.OpenElement(67, "li");
                    builder2.AddAttribute(68, "class", "list-group-item d-flex justify-content-between lh-condensed");
                    builder2.OpenElement(69, "div");
                    builder2.AddMarkupContent(70, "<div class=\"text-muted\">Телефон</div>\n                                            ");
                    builder2.OpenElement(71, "div");
                    if(!string.IsNullOrWhiteSpace(Client.User.PhoneNumber)) {
                        builder2.AddContent(72, Client.User.PhoneNumber);
                        builder2.OpenElement(73, "input");
                        builder2.AddAttribute(74, "type", "checkbox");
                        builder2.AddAttribute(75, "checked", Client.User.PhoneNumberConfirmed);
                        builder2.AddAttribute(76, "disabled", "disabled");
                        builder2.CloseElement();
                    }
                    builder2.CloseElement();
                    builder2.CloseElement();
                    builder2.AddMarkupContent(77, "\n                                        ");
                    builder2.OpenElement(78, "div");
                    builder2.AddMarkupContent(79, "<div class=\"text-muted\">Аутентификация</div>\n                                            ");
                    builder2.OpenElement(80, "div");
                    builder2.AddMarkupContent(81, "\n                                                Неудачных попыток: ");
                    builder2.AddContent(82, Client.User.AccessFailedCount);
                    builder2.AddMarkupContent(83, "\n                                                ");
                    builder2.OpenElement(84, "input");
                    builder2.AddAttribute(85, "type", "checkbox");
                    builder2.AddAttribute(86, "title", "Блокировать после неуданых попыток");
                    builder2.AddAttribute(87, "checked", Client.User.LockoutEnabled);
                    builder2.AddAttribute(88, "disabled", "disabled");
                    builder2.CloseElement();
                    builder2.AddMarkupContent(89, "\n                                                ");
                    builder2.OpenElement(90, "input");
                    builder2.AddAttribute(91, "type", "checkbox");
                    builder2.AddAttribute(92, "title", "Двухфакторная аутентификация");
                    builder2.AddAttribute(93, "checked", Client.User.TwoFactorEnabled);
                    builder2.AddAttribute(94, "disabled", "disabled");
                    builder2.CloseElement();
                    builder2.CloseElement();
                    builder2.CloseElement();
                    builder2.CloseElement();
                }
                // A non-null but empty Contacts collection still renders the label, followed by an
                // empty inner list.
                if(Client.Contacts != null) {
                    builder2.OpenElement(95, "li");
                    builder2.AddAttribute(96, "class", "list-group-item d-flex justify-content-between lh-condensed");
                    builder2.OpenElement(97, "div");
                    builder2.AddAttribute(98, "class", "d-flex flex-fill");
                    builder2.AddMarkupContent(99, "<div class=\"text-muted\">Контакты</div>\n                                            ");
                    builder2.OpenElement(100, "ul");
                    builder2.AddAttribute(101, "class", "list-group list-group-flush flex-fill");
                    // Each contact becomes a row with its type on the left and its presentation
                    // text on the right. The same sequence numbers are reused on every iteration,
                    // which is how the renderer expects loop bodies to be numbered.
                    foreach(var contact in Client.Contacts) {
                        builder2.OpenElement(102, "li");
                        builder2.AddAttribute(103, "class", "list-group-item d-flex justify-content-between lh-condensed");
                        builder2.OpenElement(104, "div");
                        builder2.AddAttribute(105, "class", "text-muted");
                        builder2.AddContent(106, contact.Type);
                        builder2.CloseElement();
                        builder2.AddMarkupContent(107, "\n                                                        ");
                        builder2.OpenElement(108, "div");
                        builder2.AddContent(109, contact.Presentation);
                        builder2.CloseElement();
                        builder2.CloseElement();
                    }
                    builder2.CloseElement();
                    builder2.CloseElement();
                    builder2.CloseElement();
                }

                // Closes the outer list opened when Client was available. The three closes after
                // the if/else end card-body, card and column for both branches.
                builder2.CloseElement();
            }
            builder2.CloseElement();
            builder2.CloseElement();
            builder2.CloseElement();
            builder2.AddMarkupContent(110, "\n            ");
            builder2.OpenElement(111, "div");
            builder2.AddAttribute(112, "class", "col-sm-6");
            builder2.OpenComponent<TabsNode>(113);
            builder2.AddComponentParameter(114, "ID", "clientTabs");
            builder2.AddComponentParameter(115, "Class", "");
            // OnTabSelect runs after each tab switch and stores the new title, which
            // OnInitializedAsync reads back on a later visit.
            builder2.AddComponentParameter(116, "AfterSelect", OnTabSelect);
            builder2.AddAttribute(117, "ChildContent", (RenderFragment)((builder3) => {
                builder3.OpenComponent<TabNode>(118);
                builder3.AddComponentParameter(119, "Title", "Обмены");
                builder3.AddComponentParameter(120, "Class", "flex-column");
                builder3.AddAttribute(121, "ChildContent", (RenderFragment)((builder4) => {
                    builder4.OpenComponent<manager.client.Shared.ClientExchanges>(122);
                    // The exchanges and accounts tabs get only the id from the route.
                    builder4.AddComponentParameter(123, "ClientID", id);
                    builder4.CloseComponent();
                }));
                builder3.CloseComponent();
                builder3.AddMarkupContent(124, "\n                    ");
                builder3.OpenComponent<TabNode>(125);
                builder3.AddComponentParameter(126, "Title", "Счета");
                builder3.AddComponentParameter(127, "Class", "flex-column");
                builder3.AddAttribute(128, "ChildContent", (RenderFragment)((builder4) => {
                    builder4.OpenComponent<manager.client.Shared.ClientAccounts>(129);
                    builder4.AddComponentParameter(130, "ClientID", id);
                    builder4.CloseComponent();
                }));
                builder3.CloseComponent();
                builder3.AddMarkupContent(131, "\n                    ");
                builder3.OpenComponent<TabNode>(132);
                builder3.AddComponentParameter(133, "Title", "Движения баланса");
                builder3.AddComponentParameter(134, "Class", "flex-column");
                builder3.AddAttribute(135, "ChildContent", (RenderFragment)((builder4) => {
                    builder4.OpenComponent<manager.client.Shared.ClientBalanceHistory>(136);
                    // Two-way binding: the tab receives the current Client and may hand back a new
                    // instance. That instance replaces this page's Client until the next
                    // successful refresh assigns it again.
                    builder4.AddComponentParameter(137, "Client", Client);
                    builder4.AddComponentParameter(138, "ClientChanged", (Action<shared.Client>)((__value) => Client = __value));
                    builder4.CloseComponent();
                }));
                builder3.CloseComponent();
                builder3.AddMarkupContent(139, "\n                    ");
                builder3.OpenComponent<TabNode>(140);
                builder3.AddComponentParameter(141, "Title", "Партнерки");
                builder3.AddComponentParameter(142, "Class", "flex-column");
                builder3.AddAttribute(143, "ChildContent", (RenderFragment)((builder4) => {
                    builder4.OpenComponent<manager.client.Shared.ClientReferrals>(144);
                    builder4.AddComponentParameter(145, "Client", Client);
                    builder4.AddComponentParameter(146, "ClientChanged", (Action<shared.Client>)((__value) => Client = __value));
                    builder4.CloseComponent();
                }));
                builder3.CloseComponent();
            }));
            // Stores the TabsNode instance in tabs so that the saved tab can be selected from
            // code.
            builder2.AddComponentReferenceCapture(147, (__value) => tabs = (manager.client.Templates.TabsNode)__value);
            builder2.CloseComponent();
            builder2.CloseElement();
            builder2.CloseElement();
        }));
        builder.CloseComponent();
    }




    /// <summary>
    /// Releases the refresher created in OnInitialized; the null-conditional call covers disposal
    /// before initialization ran.
    /// </summary>
    public void Dispose() {
        refresher?.Dispose();
    }
    /// <summary>
    /// The framework runs this before OnInitializedAsync, so refreshing is set up before the saved
    /// tab is restored; 5000 is passed to PageRefresh.Run along with refresh.
    /// </summary>
    protected override void OnInitialized() {
        refresher = PageRefresh.Run(refresh, 5000);
    }

    protected async override Task OnInitializedAsync() {
        // Awaiting yields so the first render can run and capture tabs, and the 500 ms delay gives
        // that render time to finish. If tabs is still null afterwards, or the stored title is
        // blank, no tab is selected from code.
        await Task.Delay(500);
        // Falls back to the title of the first tab when nothing has been stored.
        var activeTab = await storage.GetString("ClientPageActiveTab", "Обмены");
        if(tabs != null && !string.IsNullOrWhiteSpace(activeTab)) {
            await tabs.Select(activeTab);
        }
    }

    /// <summary>
    /// Fetches the client by numeric id and assigns Client only on a successful result, so a failed
    /// result leaves the previous data on screen.
    /// </summary>
    protected async Task refresh() {
        try {
            // int.Parse throws for a non-numeric id. The catch below logs it, so the page keeps
            // showing Loading instead of failing.
            var res = await repository.GetClient(int.Parse(id));
            if(res.Success) {
                Client = res.Value;
                // InvokeAsync dispatches StateHasChanged onto the component's dispatcher, which is
                // required when refresh is called from outside the renderer's context.
                await InvokeAsync(StateHasChanged);
            }
        } catch(Exception ex) {
            // Errors are only written to the console; nothing is shown on the page.
            Console.WriteLine("Client info error " + ex.Message);
        }
    }

    /// <summary>
    /// Saves the newly selected tab's title under the same key that OnInitializedAsync reads, so
    /// reopening a client page returns to that tab.
    /// </summary>
    private async Task OnTabSelect(ITabNode tab) {
        await storage.SetString("ClientPageActiveTab", tab.GetTitle());
    }
}
