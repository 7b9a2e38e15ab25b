/*
 * Tab and tab-container contracts; containers add tabs and select by title.
 */
namespace manager.client.Templates;

public interface ITabNode
{
    bool Active { get; set; }
    string GetTitle();
}

public interface ITabsNode
{
    ITabNode? Active { get; set; }
    void Add(ITabNode tab);
    Task Select(string title);
}
