/*
 * Renders the side navigation. It shows a brand link and a toggle button, then a collapsible list
 * of NavLink items chosen by the roles stored in LocalStorage settings. BuildRenderTree sends each
 * permitted static table through RenderNavItems, and each table gets its own region. Until roles
 * are loaded the list stays empty. OnInitialized starts a PageRefresh whose callback re-renders
 * once roles appear and then stops it, and Dispose releases that refresher.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using manager.client.Templates;

namespace manager.client.Shared
{
    public class NavMenu : ComponentBase, IDisposable
    {
        /// <summary>
        /// Each entry is (Href, Icon, Title): Href is relative to the app base, Icon is added after
        /// the "oi" class and Title is the visible label. These items are shown to any of Support,
        /// Managers or Administrators.
        /// </summary>
        private static readonly (string Href, string Icon, string Title)[] commonItems =
        {
            ("", "oi-home", "Сводка"),
            ("currencies", "oi-yen", "Валюты"),
            ("exchanges", "oi-loop", "Обмены"),
            ("notifications", "oi-bell", "Оповещения"),
            ("reports", "oi-bar-chart", "Отчеты"),
            ("infopages", "oi-book", "Страницы"),
        };

        /// <summary>
        /// Shown to Managers and Administrators only.
        /// </summary>
        private static readonly (string Href, string Icon, string Title)[] managerItems =
        {
            ("courses", "oi-random", "Курсы"),
            ("costbalances", "oi-calculator", "Прибыль"),
            ("workshift", "oi-people", "Смены"),
        };

        /// <summary>
        /// Shown to Support and Administrators only.
        /// </summary>
        private static readonly (string Href, string Icon, string Title)[] supportItems =
        {
            ("active", "oi-plus", "Активные обмены"),
            ("managedaccounts", "oi-list-rich", "Счета обменника"),
            ("transfers", "oi-transfer", "Платежи"),
            ("clients", "oi-person", "Клиенты"),
            ("reviews", "oi-thumb-up", "Отзывы"),
            ("accounts", "oi-list-rich", "Реквизиты"),
            ("blacklist", "oi-ban", "Черный список"),
            ("sms", "oi-envelope-closed", "SMS"),
        };

        /// <summary>
        /// Shown to Administrators only. For example, a user with only Managers sees commonItems
        /// and managerItems, while Administrators see all four tables.
        /// </summary>
        private static readonly (string Href, string Icon, string Title)[] adminItems =
        {
            ("robots", "oi-dashboard", "Процессы"),
            ("logging", "oi-pulse", "Логи"),
        };

        [Inject] LocalStorage storage { get; set; }
        /// <summary>
        /// Starts collapsed. Each click on the button or inside the item list flips this flag, and
        /// the next render adds or drops the collapse class.
        /// </summary>
        bool collapseNavMenu = true;
        void ToggleNavMenu()
        {
            collapseNavMenu = !collapseNavMenu;
        }
        /// <summary>
        /// Kept so the refresh callback can stop itself and Dispose can release it. It stays null
        /// if PageRefresh.Run threw.
        /// </summary>
        private PageRefresh refresher;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // One callback is shared by the button and the item container, so both flip the same
            // flag.
            var toggle = EventCallback.Factory.Create<MouseEventArgs>(this, ToggleNavMenu);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "toggled-bar-wrap");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "style", "padding:2px!important;width:50px;");
            builder.AddAttribute(4, "class", "top-row pl-4 navbar navbar-dark");
            builder.OpenElement(5, "a");
            builder.AddAttribute(6, "class", "navbar-brand");
            builder.AddAttribute(7, "style", "margin:auto;");
            builder.AddAttribute(8, "href");
            builder.AddContent(9, Program.Abbreviation);
            builder.CloseElement();
            builder.OpenElement(10, "button");
            builder.AddAttribute(11, "class", "navbar-toggler");
            builder.AddAttribute(12, "onclick", toggle);
            builder.AddMarkupContent(13, "<span class=\"navbar-toggler-icon\"></span>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(14, "div");
            // A null value makes Blazor omit the attribute, so the expanded state renders this div
            // with no class at all.
            builder.AddAttribute(15, "class", collapseNavMenu ? "collapse" : null);
            // A click anywhere in the list, including on a link, also toggles the flag, which
            // collapses an expanded menu after navigation.
            builder.AddAttribute(16, "onclick", toggle);
            builder.OpenElement(17, "ul");
            builder.AddAttribute(18, "class", "nav left-nav flex-column");

            // Lifted comparison: a null storage, Settings or Roles yields false, so no items are
            // listed until roles load.
            if (storage?.Settings?.Roles?.Count > 0)
            {
                var roles = storage.Settings.Roles;
                bool isSupport = roles.Contains("Support");
                bool isManager = roles.Contains("Managers");
                bool isAdmin = roles.Contains("Administrators");

                if (isSupport || isManager || isAdmin)
                {
                    // A region gives RenderNavItems its own sequence-number space, so its fixed
                    // numbers 0–6 don't clash with the outer numbers or with the other tables.
                    builder.OpenRegion(19);
                    RenderNavItems(builder, commonItems);
                    builder.CloseRegion();
                }
                if (isManager || isAdmin)
                {
                    builder.OpenRegion(20);
                    RenderNavItems(builder, managerItems);
                    builder.CloseRegion();
                }
                if (isSupport || isAdmin)
                {
                    builder.OpenRegion(21);
                    RenderNavItems(builder, supportItems);
                    builder.CloseRegion();
                }
                if (isAdmin)
                {
                    builder.OpenRegion(22);
                    RenderNavItems(builder, adminItems);
                    builder.CloseRegion();
                }
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        private static void RenderNavItems(RenderTreeBuilder builder, IEnumerable<(string Href, string Icon, string Title)> items)
        {
            foreach (var item in items)
            {
                builder.OpenElement(0, "li");
                builder.AddAttribute(1, "class", "nav-item");
                builder.OpenComponent<NavLink>(2);
                builder.AddComponentParameter(3, "class", "nav-link");
                builder.AddComponentParameter(4, "href", item.Href);
                // The empty href (home) must match the whole URL, or it would be highlighted on
                // every page. Other items match by prefix, so a path like exchanges/5 keeps
                // Exchanges highlighted.
                builder.AddComponentParameter(5, "Match", item.Href.Length == 0 ? NavLinkMatch.All : NavLinkMatch.Prefix);
                builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(content =>
                    content.AddMarkupContent(0, $"<span class=\"oi {item.Icon}\" aria-hidden=\"true\"></span> {item.Title}")));
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        protected override void OnInitialized()
        {
            try
            {
                // Each time PageRefresh invokes this callback, it checks for roles. Once roles are
                // present, it stops the refresher and re-renders through InvokeAsync, which runs
                // the render on the component's dispatcher.
                refresher = PageRefresh.Run(async () =>
                {
                    try
                    {
                        if (storage?.Settings?.Roles?.Count > 0)
                        {
                            refresher?.Stop();
                            await InvokeAsync(StateHasChanged);
                        }
                    }
                    catch (Exception ex) { Console.WriteLine(ex.Message); }
                }, 2000);
            }
            catch (Exception ex) { Console.WriteLine(ex.Message); }
        }
        /// <summary>
        /// Releases the refresher if it was created.
        /// </summary>
        public void Dispose()
        {
            refresher?.Dispose();
        }
    }
}
