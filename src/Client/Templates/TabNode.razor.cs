/*
 * Defines a single tab that registers itself with the cascading tab container when initialized.
 * The container then sets Active and finds the tab by GetTitle.
 */
namespace manager.client.Templates;
using Microsoft.AspNetCore.Components;

public partial class TabNode : ComponentBase, ITabNode
{
    [Parameter]
    public string Class { get; set; }
    [Parameter]
    public RenderFragment ChildContent { get; set; }
    [CascadingParameter]
    private ITabsNode tabs { get; set; }
    [Parameter]
    public string Title { get; set; }
    public bool Active { get; set; }

    protected override void OnInitialized()
    {
        tabs.Add(this);
    }

    public string GetTitle() => Title;
}
