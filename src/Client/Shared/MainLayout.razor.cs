/*
 * Lays out every page as a sidebar holding NavMenu, followed by the routed page Body.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace manager.client.Shared
{
    public class MainLayout : LayoutComponentBase
    {
        [Inject] private NotificationService notification { get; set; } = null;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "sidebar toggled-bar");
            builder.OpenComponent<NavMenu>(2);
            builder.CloseComponent();
            builder.CloseElement();
            // Body is the page content the router places into this layout.
            builder.AddContent(3, Body);
        }
    }
}
