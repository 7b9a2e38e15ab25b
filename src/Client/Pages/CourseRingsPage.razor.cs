/*
 * Loads course rings from the injected repository into LoadedRings once on initialization, and the
 * Rings property derives the displayed list from them on each read. Clicking a column header
 * stores the sort column and re-renders, so Rings re-sorts, while getClass marks that header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using shared;

namespace manager.client.Pages;

public partial class CourseRingsPage : ComponentBase, IDisposable
{
    [Inject]
    private IManagerRepository repository { get; set; }

    private manager.client.Templates.PageRefresh refresher;
    private int iteration = 0;
    private string orderColumn;
    public List<CourseRing> Rings
    {
        get
        {
            var res = new List<CourseRing>();

            // Only rings whose Old exceeds five minutes are kept.
            var rs = LoadedRings.Where(r=>r.Old > TimeSpan.FromMinutes(5));
            switch (orderColumn)
            {
                // A null or unrecognised column falls back to FlowMinProfit, descending.
                default: rs = rs.OrderByDescending(r => r.FlowMinProfit); break;
                case "maxflow": rs = rs.OrderByDescending(r => r.FlowMaxProfit); break;
                case "profit": rs = rs.OrderByDescending(r => r.Profit); break;
            }

            var list = rs.ToList();
            res.AddRange(list.Take(100));
            // Beyond the top 100, up to 15 from the tail are appended: with 130 rings, items
            // 115–129 follow; with 105, items 100–104.
            if (list.Count > 100)
                res.AddRange(list.TakeLast(Math.Min(15,list.Count-100)));
            
            return res;
        }
    }

    protected override void OnInitialized() { refresh(); }

    public List<CourseRing> LoadedRings = new();
    protected async Task refresh()
    {
        try
        {
            // Each call takes a new number, so a response is applied only if no later refresh
            // started meanwhile.
            var iter = ++iteration;
            var res = await repository.GetCourseRings();
            if (res.Code == 0 && iter >= iteration)
            {
                LoadedRings = res.Value;
                StateHasChanged();
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    async Task clickTitle(string column)
    {
        orderColumn = column;
        StateHasChanged();
    }
    protected string getClass(string column)
    {
        return column == orderColumn ? "sorting_desc" : "";
    }

    public void Dispose() { refresher?.Dispose(); }
}
