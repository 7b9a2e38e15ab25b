/*
 * Provides a page shell that sets the browser title through JS interop, hosts tabs that register
 * themselves via Add, and can run a periodic refresh. When RefreshPeriod is positive, the refresh
 * runs PageRefresh on a background loop that calls RefreshAction and then rerenders. Dispose stops
 * that loop.
 */
namespace manager.client.Templates;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

public partial class PageTemplate : ComponentBase, ITabsNode, IDisposable
{
    private PageRefresh refresher;
    [Parameter]
    public RenderFragment Title { get; set; }
    protected string title;
    [Parameter]
    public string TitleText
    {
        get { return this.title; }
        set
        {
            this.title = value;
            // The JS call is started but not awaited; the title is prefixed with
            // Program.Abbreviation and a dash.
            jsRuntime.InvokeAsync<object>("JsFunctions.setTitle", Program.Abbreviation + "-" + value);
        }
    }
    [Parameter]
    public RenderFragment Content { get; set; }
    [Parameter]
    public RenderFragment Actions { get; set; }
    [Parameter]
    public RenderFragment Tabs { get; set; }
    [Inject]
    IJSRuntime jsRuntime { get; set; }

    [Inject]
    LocalStorage storage { get; set; }

    [Parameter]
    public int RefreshPeriod { get; set; }
    [Parameter]
    public Func<Task> RefreshAction { get; set; }
    public ITabNode Active { get; set; }

    protected List<ITabNode> tabs { get; set; } = new List<ITabNode>();
    /// <summary>
    /// The first tab to register becomes active; later tabs start inactive.
    /// </summary>
    public virtual void Add(ITabNode tab)
    {
        tabs.Add(tab);
        if (tabs.Count == 1)
        {
            tab.Active = true;
            Active = tab;
        }
        this.StateHasChanged();
    }
    public virtual async Task Select(string title)
    {
        // SingleOrDefault throws if two tabs share the title; an unknown title does nothing.
        var finded = tabs.SingleOrDefault(t => t.GetTitle() == title);
        if (finded != null)
            clickTab(finded);
    }
    protected virtual void clickTab(ITabNode ontab)
    {
        // Selecting the active tab returns early without rerendering.
        if (Active == ontab) return;
        foreach (var tab in tabs)
            tab.Active = false;
        ontab.Active = true;
        this.Active = ontab;
        this.StateHasChanged();
    }
    void back()
    {
        storage.GoBack();
    }
    protected override void OnInitialized()
    {
        base.OnInitialized();
        // The refresher is created once and only for a positive RefreshPeriod; a period of zero
        // means no loop.
        if (refresher == null)
            if (this.RefreshPeriod > 0)
                refresher = PageRefresh.Run(refresh, RefreshPeriod);
    }

    public void Dispose()
    {
        refresher?.Dispose();
    }
    protected async Task refresh()
    {
        try
        {
            if (RefreshAction != null)
                await RefreshAction.Invoke();
            try
            {
                // The loop runs off the render context, so the rerender is dispatched through
                // InvokeAsync, with a direct StateHasChanged as the fallback.
                await InvokeAsync(StateHasChanged);
            }
            catch (Exception)
            {
                StateHasChanged();
            }
        }
        catch (Exception)
        {
            // Passed on to the refresh loop, which logs it and does not count the refresh as done.
            throw;
        }
    }
}
