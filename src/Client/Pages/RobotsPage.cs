/*
 * Shows a table of robot processes that reloads itself, with buttons on each row to start, stop or
 * restart a robot and a popup with a robot's step-debug lines. OnInitialized starts a PageRefresh
 * with refresh, and refresh replaces the whole robots list from the repository. start, stop and
 * restart each swap in the returned RobotInfo for the row with the matching ID, so that row
 * changes before the next full reload. Clicking a row's statistics link runs openStepDebug, which
 * fills Selected and debugLines and sets stepsVisible; the popup renders from these three fields.
 * While robots is null, the table shows a single loading row.
 */
using DevExpress.Blazor;
using manager.client.Shared;
using manager.client.Templates;
using Microsoft.AspNetCore.Components;
using shared;
using templates;
namespace manager.client.Pages;

[Route("/robots")]
public class RobotsPage : ComponentBase, IDisposable
{
    [Inject] LocalStorage storage { get; set; }

    [Inject] IManagerRepository repository { get; set; }

    /// <summary>
    /// Assigned in OnInitialized and disposed in Dispose; it is null until the component has been
    /// initialised.
    /// </summary>
    private PageRefresh refresher;

    /// <summary>
    /// Bound two-way to the popup's Visible. openStepDebug sets it to true, and the popup's
    /// VisibleChanged callback writes false back when the user closes it.
    /// </summary>
    private bool stepsVisible;

    /// <summary>
    /// Null until the first refresh succeeds. An empty list renders an empty table body rather than
    /// the loading row.
    /// </summary>
    private List<RobotInfo>? robots { get; set; }

    /// <summary>
    /// Holds the response of the last start, stop or restart call. It is cleared before each call,
    /// so a call that throws leaves it null rather than holding an earlier robot's result.
    /// </summary>
    private Result<RobotInfo>? answer { get; set; }

    /// <summary>
    /// Passed to the debug view in the popup. It is replaced only when RobotStepDebug reports
    /// success.
    /// </summary>
    private List<RobotDebugLine> debugLines { get; set; }

    /// <summary>
    /// The robot whose log the popup shows; it is used only in the popup header text.
    /// </summary>
    private RobotInfo Selected { get; set; }

    /// <summary>
    /// Sequence numbers are fixed per position in the code, not per row. Every row in the loop
    /// reuses the same numbers, and no key is set, so the renderer matches rows by their position
    /// in the list.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<PageTemplate>(0);
        __builder.AddComponentParameter(1, "TitleText", "Список процессов");
        __builder.AddAttribute(2, "Content", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenElement(3, "table");
            __builder2.AddAttribute(4, "id", "RobotsTable");
            __builder2.AddAttribute(5, "class", "table table-striped table-bordered");
            __builder2.AddAttribute(6, "style", "width:100%");
            __builder2.AddMarkupContent(7, "<thead><tr><th>Группа</th>\n                    <th>Наименование</th>\n                    <th>А</th>\n                    <th>Последнее</th>\n                    <th>Статистика</th>\n                    <th>Sleep</th>\n                    <th>Join</th>\n                    <th>DeadSpan</th>\n                    <th>Действия</th></tr></thead>\n            ");
            __builder2.OpenElement(8, "tbody");
            if (robots == null)
            {
                __builder2.OpenElement(9, "tr");
                __builder2.OpenElement(10, "td");
                // Spans all nine header columns, so the loading indicator fills the whole row.
                __builder2.AddAttribute(11, "colspan", "9");
                __builder2.OpenComponent<Loading>(12);
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.CloseElement();
            }
            else
            {
                // Row counter for the striping class: row 1 gets "odd", row 2 gets "even", and so
                // on.
                int i = 1;
                // Each iteration of foreach has its own robot variable, so every click lambda
                // below captures its own row's robot rather than the last one.
                foreach (var robot in robots)
                {
                    __builder2.OpenElement(13, "tr");
                    __builder2.AddAttribute(14, "role", "row");
                    __builder2.AddAttribute(15, "class", i % 2 == 0 ? "even" : "odd");
                    __builder2.OpenElement(16, "td");
                    __builder2.AddContent(17, robot.Group);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(18, "\n                            ");
                    __builder2.OpenElement(19, "td");
                    __builder2.AddContent(20, robot.Name);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(21, "\n                            ");
                    __builder2.OpenElement(22, "td");
                    __builder2.OpenElement(23, "input");
                    __builder2.AddAttribute(24, "title", "Активна");
                    __builder2.AddAttribute(25, "type", "checkbox");
                    // When Alive is false the checked attribute is left out. With the value-less
                    // disabled attribute below, the box works as a read-only indicator.
                    __builder2.AddAttribute(26, "checked", robot.Alive);
                    __builder2.AddAttribute(27, "disabled");
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(28, "\n                            ");
                    __builder2.OpenElement(29, "td");
                    __builder2.AddContent(30, XDateTime.View(robot.LastActive, null));
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(31, "\n                            ");
                    __builder2.OpenElement(32, "td");
                    __builder2.OpenElement(33, "a");
                    __builder2.AddAttribute(34, "href", "javascript:void(0)");
                    // Opens the log popup for this row. A callback created on this re-renders the
                    // page after the handler finishes.
                    __builder2.AddAttribute(35, "onclick", EventCallback.Factory.Create(this, async () => await openStepDebug(robot)));
                    __builder2.AddContent(36, "[");
                    __builder2.AddContent(37, robot.Stats);
                    __builder2.AddContent(38, "]");
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(39, "\n                            ");
                    __builder2.OpenElement(40, "td");
                    __builder2.AddContent(41, robot.SleepTime.ToString());
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(42, "\n                            ");
                    __builder2.OpenElement(43, "td");
                    __builder2.AddContent(44, robot.JoinTime.ToString());
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(45, "\n                            ");
                    __builder2.OpenElement(46, "td");
                    __builder2.AddContent(47, robot.DeadSpan.ToString());
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(48, "\n                            ");
                    __builder2.OpenElement(49, "td");
                    __builder2.OpenElement(50, "span");
                    __builder2.AddAttribute(51, "class", "oi oi-media-play text-success small-btn");
                    __builder2.AddAttribute(52, "aria-hidden", "true");
                    __builder2.AddAttribute(53, "title", "Старт");
                    // The buttons pass only the ID. The row is then updated from whatever
                    // RobotInfo the repository returns.
                    __builder2.AddAttribute(54, "onclick", EventCallback.Factory.Create(this, async () => await start(robot.ID)));
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(55, "\n                                ");
                    __builder2.OpenElement(56, "span");
                    __builder2.AddAttribute(57, "class", "oi oi-media-pause text-danger small-btn ml-3");
                    __builder2.AddAttribute(58, "aria-hidden", "true");
                    __builder2.AddAttribute(59, "title", "Стоп");
                    __builder2.AddAttribute(60, "onclick", EventCallback.Factory.Create(this, async () => await stop(robot.ID)));
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(61, "\n                                ");
                    __builder2.OpenElement(62, "span");
                    __builder2.AddAttribute(63, "class", "oi oi-media-skip-forward text-warning small-btn ml-3");
                    __builder2.AddAttribute(64, "aria-hidden", "true");
                    __builder2.AddAttribute(65, "title", "Рестарт");
                    __builder2.AddAttribute(66, "onclick", EventCallback.Factory.Create(this, async () => await restart(robot.ID)));
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    i++;
                }
            }
            __builder2.CloseElement();
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(67, "\n\n");
        // The popup is always part of the render tree; stepsVisible alone decides whether it is
        // shown.
        __builder.OpenComponent<DxPopup>(68);
        // Before any robot has been picked, Selected is null and the header shows just the prefix.
        __builder.AddComponentParameter(69, "HeaderText", "Лог процесса " + Selected?.Name);
        __builder.AddComponentParameter(70, "CssClass", "big-popup h-85");
        __builder.AddComponentParameter(71, "Visible", stepsVisible);
        __builder.AddComponentParameter(72, "VisibleChanged", EventCallback.Factory.Create<bool>(this, __value => stepsVisible = __value));
        __builder.AddAttribute(73, "BodyContentTemplate", (Microsoft.AspNetCore.Components.RenderFragment<IPopupElementInfo>)((popupContext) => (__builder2) => {
            __builder2.OpenComponent<RobotDebugView>(74);
            // Hands over the current debugLines on each render, so lines loaded by openStepDebug
            // appear when it re-renders.
            __builder2.AddComponentParameter(75, "Lines", debugLines);
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }
    
    public void Dispose()
    {
        // Uses the null-conditional operator because Dispose can run before OnInitialized has
        // assigned the refresher.
        refresher?.Dispose();
    }

    protected override void OnInitialized()
    {
        // Hands refresh and 5000 to PageRefresh.Run. The returned object is kept only so that
        // Dispose can dispose it.
        refresher = PageRefresh.Run(refresh, 5000);
    }

    private async Task refresh()
    {
        try
        {
            // Replaces the whole list, which also discards any row swapped in by start, stop or
            // restart since the last reload.
            robots = await repository.GetRobots();
            StateHasChanged();
        }
        catch (Exception e)
        {
            // Errors are only logged. robots keeps its previous value, so the table shows the last
            // good data or stays on the loading row.
            Console.WriteLine("Robots refresh error " + e.Message);
        }
    }


    private async Task start(int id)
    {
        try
        {
            answer = null;
            answer = await repository.RobotStart(id);
            // Only code 0 changes the table. Any other code leaves the list as it is and shows
            // nothing to the user.
            if (answer.Code == 0)
            {
                // Finds the entry whose ID equals the returned robot's ID, not the requested id,
                // and replaces it. This makes the row show the new state without waiting for the
                // next refresh.
                for (int i = 0; i < robots.Count; i++)
                {
                    if (robots[i].ID == answer.Value.ID)
                    {
                        robots[i] = answer.Value;
                        StateHasChanged();
                    }
                }
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("Robot start error " + e.Message);
        }
    }

    private async Task stop(int id)
    {
        try
        {
            answer = null;
            // Same flow as start, using the robot returned by RobotStop.
            answer = await repository.RobotStop(id);
            if (answer.Code == 0)
            {
                for (int i = 0; i < robots.Count; i++)
                {
                    if (robots[i].ID == answer.Value.ID)
                    {
                        robots[i] = answer.Value;
                        StateHasChanged();
                    }
                }
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("Robot stop error " + e.Message);
        }
    }

    private async Task restart(int id)
    {
        try
        {
            answer = null;
            // Same flow as start, using the robot returned by RobotRestart.
            answer = await repository.RobotRestart(id);
            if (answer.Code == 0)
            {
                for (int i = 0; i < robots.Count; i++)
                {
                    if (robots[i].ID == answer.Value.ID)
                    {
                        robots[i] = answer.Value;
                        StateHasChanged();
                        
                    }
                }
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("Robot restart error " + e.Message);
        }
    }

    private async Task openStepDebug(RobotInfo info)
    {
        Selected = info;
        // Selected is set before this await, so the header already names the clicked robot when
        // the popup opens.
        var result = await repository.RobotStepDebug(info.ID);
        // With a non-zero code nothing is changed and the popup stays closed.
        if (result.Code==0)
        {
            debugLines = result.Value;
            stepsVisible = true;
            // InvokeAsync routes the re-render through the component's dispatcher.
            await InvokeAsync(StateHasChanged);
        }
    }
}
