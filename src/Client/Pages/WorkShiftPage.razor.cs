/*
 * Backs a Blazor page that edits work-shift groups and their schedules through an injected
 * repository. On start it loads the group list and the schedule list in parallel. Selecting a
 * group loads it, gives it a one-day Begin/End window and then loads that group's schedules. Shift
 * changes stay local to the selected group until editGroup sends the whole group, after which the
 * lists are reloaded. Most methods catch repository failures and only write the message to the
 * console.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using shared;
using System;

namespace manager.client.Pages;

public partial class WorkShiftPage : ComponentBase, IDisposable
{
    [Inject] IManagerRepository repository { get; set; }

    List<WorkShiftGroup> Groups { get; set; }

    WorkShiftGroup Group { get; set; }

    List<WorkShiftShedule> GroupShedules { get; set; }

    List<WorkShiftShedule> Shedules { get; set; }

    public void Dispose()
    {
    }

    protected override async Task OnInitializedAsync()
    {
        // Both loads run concurrently and each catches its own exception, so one failing leaves
        // its list null while the other still fills.
        await Task.WhenAll(
            refreshGroups(),
            refreshSheds());
    }

    private async Task refreshGroups()
    {
        try
        {
            this.Groups = await repository.GetWorkShiftGroups();
            this.StateHasChanged();
        }
        catch (System.Exception e)
        {
            System.Console.WriteLine(e.Message);
        }
    }

    private async Task selectGroup(int id)
    {
        try
        {
            this.Group = await repository.GetWorkShiftGroup(id);
            // Begin is midnight of the current day and End is midnight of the next: a Now of 14:30
            // gives Begin 00:00 and End 00:00 the following day. Both travel with the group to
            // edit and generate.
            this.Group.Begin = templates.Time.Now.Date;
            this.Group.End = Group.Begin.AddDays(1);
            await refreshGroupSheds();
        }
        catch (System.Exception e)
        {
            System.Console.WriteLine(e.Message);
        }
    }

    private async Task createGroup()
    {
        var newGroup = new WorkShiftGroup() { Name = "Новая группа" };
        var result = await repository.WorkShiftGroupCreate(newGroup);
        // Only code 0 counts as success. Any other code leaves the selection unchanged and is not
        // reported. This method has no try/catch, so a thrown exception propagates.
        if (result.Code == 0)
        {
            Group = result.Value;
            await refreshGroups();
        }
    }

    private async Task createShift()
    {
        // The new shift starts where the latest non-deleted shift ends. For example, shifts at
        // 0h+12h and 12h+12h give a start of 24h.
        TimeSpan max = TimeSpan.Zero;
        var shifts = Group.Shifts.Where(s => !s.Deleted).ToList();
        foreach (var item in shifts)
        {
            if (item.Shift + item.Span > max)
            {
                max = (item.Shift + item.Span);
            }
        }

        var ws = new WorkShift() { Name = "Новая смена", GroupId = Group.ID, Shift = max };

        // The span is copied from the first remaining shift, or is 12 hours when there are none.
        if (shifts.Count > 0)
        {
            ws.Span = shifts[0].Span;
        }
        else
        {
            ws.Span = TimeSpan.FromHours(12);
        }

        // The shift is added only to the local group and is not stored until editGroup succeeds.
        Group.Shifts.Add(ws);
    }

    private async Task editGroup()
    {
        try
        {
            var result = await repository.WorkShiftGroupEdit(Group);
            if (result.Code == 0)
            {
                Group = result.Value;
                await refreshGroups();
                this.StateHasChanged();
                await refreshGroupSheds();
            }
        }
        catch (System.Exception e)
        {
            System.Console.WriteLine(e.Message);
        }
    }

    private async Task deleteGroup()
    {
        try
        {
            await repository.WorkShiftGroupDelete(Group.ID);
            // The selection is cleared before refreshGroupSheds so that it sets GroupShedules to
            // null. If the delete throws, the group stays selected.
            this.Group = null;
            await refreshGroups();
            this.StateHasChanged();
            await refreshGroupSheds();
        }
        catch (System.Exception e)
        {
            System.Console.WriteLine(e.Message);
        }
    }

    private async Task generate()
    {
        try
        {
            var result = await repository.WorkShiftGenerateShedules(Group);

            if (result.Code == 0)
            {
                Group = result.Value;
                await refreshGroupSheds();
            }
        }
        catch (System.Exception e)
        {
            System.Console.WriteLine(e.Message);
        }
    }

    private async Task refreshGroupSheds()
    {
        try
        {
            if (Group != null)
            {
                GroupShedules = await repository.GetWorkShiftShedules(Group.ID);
            }
            else
            {
                GroupShedules = null;
            }
            // InvokeAsync runs the render request on the component's dispatcher.
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }

    private void deleteShift(WorkShift shift)
    {
        // This is a soft delete. The shift stays in Group.Shifts but is skipped by createShift,
        // and the flag goes to the repository with the next editGroup.
        shift.Deleted = true;
        this.StateHasChanged();
    }

    private async Task refreshSheds()
    {
        try
        {
            this.Shedules = await repository.GetWorkShiftShedules(null);
            this.StateHasChanged();
        }
        catch (Exception e)
        {
            System.Console.WriteLine(e.Message);
        }
    }

    private async Task deleteShedule(WorkShiftShedule shedule)
    {
        try
        {
            var result = await repository.WorkShiftSheduleDelete(shedule);
            if (result.Code == 0)
            {
                // The repository returns the updated list, which replaces Shedules. GroupShedules
                // is not refreshed here.
                this.Shedules = result.Value;
            }
            else
            {
                System.Console.WriteLine($"Shedule delete error {result.Code} {result.Description}");
            }
            this.StateHasChanged();
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }
}
