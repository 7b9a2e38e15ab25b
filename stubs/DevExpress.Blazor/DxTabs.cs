// Stand-in for DevExpress Blazor (a commercial component library not served here): tabs, drawn
// as Bootstrap nav tabs.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace DevExpress.Blazor
{
    /// <summary>
    /// A row of tab headers (one per DxTabPage inside, showing its Text) above the active page's
    /// content. The first page is active at first; a click on a header activates its page and
    /// raises ActiveTabIndexChanged with the page's index.
    /// </summary>
    public class DxTabs : ComponentBase
    {
        private readonly List<DxTabPage> pages = new List<DxTabPage>();
        private int activeIndex;

        /// <summary>The pages: DxTabPage components.</summary>
        [Parameter]
        public RenderFragment ChildContent { get; set; }

        /// <summary>Raised with the index of the page a click activated.</summary>
        [Parameter]
        public EventCallback<int> ActiveTabIndexChanged { get; set; }

        /// <summary>CSS classes added to the tabs' div.</summary>
        [Parameter]
        public string CssClass { get; set; }

        internal bool IsActive(DxTabPage page) => pages.IndexOf(page) == activeIndex;

        internal void AddPage(DxTabPage page)
        {
            if (!pages.Contains(page))
            {
                pages.Add(page);
                StateHasChanged();
            }
        }

        internal void RemovePage(DxTabPage page)
        {
            var index = pages.IndexOf(page);
            if (index >= 0)
            {
                pages.RemoveAt(index);
                if (activeIndex >= pages.Count)
                {
                    activeIndex = Math.Max(0, pages.Count - 1);
                }
                StateHasChanged();
            }
        }

        internal void PageChanged()
        {
            StateHasChanged();
        }

        private async Task activate(int index)
        {
            if (index == activeIndex)
            {
                return;
            }
            activeIndex = index;
            foreach (var page in pages)
            {
                page.Refresh();
            }
            await ActiveTabIndexChanged.InvokeAsync(index);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", string.IsNullOrWhiteSpace(CssClass) ? "dx-tabs" : "dx-tabs " + CssClass);
            builder.OpenElement(2, "ul");
            builder.AddAttribute(3, "class", "nav nav-tabs");
            builder.AddAttribute(4, "role", "tablist");
            for (var i = 0; i < pages.Count; i++)
            {
                var index = i;
                builder.OpenElement(5, "li");
                builder.AddAttribute(6, "class", "nav-item");
                builder.OpenElement(7, "button");
                builder.AddAttribute(8, "type", "button");
                builder.AddAttribute(9, "role", "tab");
                builder.AddAttribute(10, "class", index == activeIndex ? "nav-link active" : "nav-link");
                builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => activate(index)));
                builder.AddContent(12, pages[index].Text);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "tab-content");
            builder.OpenComponent<CascadingValue<DxTabs>>(15);
            builder.AddComponentParameter(16, "Value", this);
            builder.AddComponentParameter(17, "IsFixed", true);
            builder.AddComponentParameter(18, "ChildContent", ChildContent);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
