// Stand-in for DevExpress Blazor (a commercial component library not served here): one page of
// DxTabs.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace DevExpress.Blazor
{
    /// <summary>
    /// A page of DxTabs: its Text is the tab's header, its ChildContent shows while it is the
    /// active page.
    /// </summary>
    public class DxTabPage : ComponentBase, IDisposable
    {
        private string lastText;

        [CascadingParameter]
        private DxTabs Tabs { get; set; }

        /// <summary>The tab's header text.</summary>
        [Parameter]
        public string Text { get; set; }

        /// <summary>The page's content.</summary>
        [Parameter]
        public RenderFragment ChildContent { get; set; }

        internal void Refresh()
        {
            StateHasChanged();
        }

        protected override void OnInitialized()
        {
            lastText = Text;
            Tabs?.AddPage(this);
        }

        protected override void OnParametersSet()
        {
            if (Text != lastText)
            {
                lastText = Text;
                Tabs?.PageChanged();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Tabs != null && !Tabs.IsActive(this))
            {
                return;
            }
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tab-pane active show");
            builder.AddAttribute(2, "role", "tabpanel");
            builder.AddContent(3, ChildContent);
            builder.CloseElement();
        }

        public void Dispose()
        {
            Tabs?.RemovePage(this);
        }
    }
}
