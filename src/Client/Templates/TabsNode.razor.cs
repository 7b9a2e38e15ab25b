/*
 * Defines a tab container that collects child tabs as they register. It activates the first one
 * and switches the active tab by title. After each real switch, it awaits the optional AfterSelect
 * callback.
 */
namespace manager.client.Templates;
using Microsoft.AspNetCore.Components;

public partial class TabsNode : ComponentBase, ITabsNode
{
    [Parameter]
    public string Class { get; set; }
    [Parameter]
    public string ID { get; set; }
    [Parameter]
    public RenderFragment ChildContent { get; set; }
    private List<ITabNode> tabs { get; set; } = new List<ITabNode>();
    [Parameter]
    public Func<ITabNode, Task> AfterSelect { get; set; }
    public ITabNode Active { get; set; }
    public void Add(ITabNode tab)
    {
        tabs.Add(tab);
        if (tabs.Count == 1)
        {
            tab.Active = true;
            Active = tab;
        }
        this.StateHasChanged();
    }
    public async Task Select(string title)
    {
        var finded = tabs.SingleOrDefault(t => t.GetTitle() == title);
        if (finded != null)
            await clickTab(finded);
    }
    /// <summary>
    /// Reselecting the active tab returns early, so AfterSelect fires only on an actual change and
    /// only after the rerender is requested.
    /// </summary>
    private async Task clickTab(ITabNode ontab)
    {
        if (Active == ontab) return;
        foreach (var tab in tabs)
            tab.Active = false;
        ontab.Active = true;
        this.Active = ontab;
        this.StateHasChanged();
        if (AfterSelect != null)
            await AfterSelect.Invoke(ontab);
    }
}
