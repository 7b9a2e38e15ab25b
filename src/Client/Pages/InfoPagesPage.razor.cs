/*
 * Backs a page for listing, creating, editing, saving and deleting info pages, whose body text
 * lives in an editor reached through the repository rather than in a field. Initialization loads
 * the enum values and the page list, and the editor is set up only after the first render.
 * Assigning Selected drives loading: it fills or clears both the editor and edit, and save and
 * delete route their outcomes back through it. Failed repository results are kept in result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using manager.client;
using manager.client.Shared;
using Microsoft.AspNetCore.Components;
using shared;
using templates;

namespace manager.client.Pages;

public partial class InfoPagesPage
{
    [Inject]
    IManagerRepository repository { get; set; }
    [Inject]
    LocalStorage storage { get; set; }

    private List<InfoPageHead> pages;
    private InfoPage edit;
    private Result result;
    private InfoPageHead selected;
    private List<InfoPageTypes> types;

    private object Selected
    {
        get => selected;
        set
        {
            var page = value as InfoPageHead;

            // Matching IDs, including both null, make the assignment a no-op, so reselecting the
            // current page does not reload it and overwrite the editor's text.
            if(page?.ID == selected?.ID) return;

            selected = page;
            if(selected == null)
            {
                edit = null;
                // Clearing runs detached so the setter returns at once; StateHasChanged goes
                // through InvokeAsync because this continues off the renderer's context.
                Task.Run(async () => 
                {
                    await repository.EditorSetContent("");
                    await InvokeAsync(StateHasChanged);
                });
            }
            else
            {
                // Loads the page detached from the setter; a load that another selection has
                // overtaken is dropped, and a failed load clears the edit and shows its error.
                var head = selected;
                repository.GetPage(selected.ID)
                    .ContinueWith<Task>(async task =>
                    {
                        var result = await task;
                        if(head != selected) return;
                        if(result.Fail)
                        {
                            this.result = result;
                            edit = null;
                            await InvokeAsync(StateHasChanged);
                            return;
                        }
                        edit = result.Value;

                        await repository.EditorSetContent(edit.Text ?? "");
                        await InvokeAsync(StateHasChanged);
                    });
            }
        }
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        
        types = Enum.GetValues(typeof(InfoPageTypes)).Cast<InfoPageTypes>().ToList();

        await listUpdate();
    }

    private async Task listUpdate()
    {
        var result = await repository.GetPages();
        if(result.Success)
            pages = result.Value;
    }
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if(firstRender)
            await repository.EditorInit("#editor");
    }
    private void create()
    {
        // Order matters: clearing the selection sets edit to null, so the new blank page must be
        // assigned afterwards.
        Selected = null;
        edit = new InfoPage();
    }
    private async Task delete()
    {
        var r = await repository.DeletePage(edit.ID);
        if(r.Fail)
        {
            result = r;
            await InvokeAsync(StateHasChanged);
            return;
        }
        Selected = null;
        await listUpdate();
        await InvokeAsync(StateHasChanged);
    }
    private async Task save()
    {
        // edit.Text is refreshed from the editor only here, just before sending.
        edit.Text = await repository.EditorGetContent();
        var r = await repository.SetPage(edit);
        if(r.Fail)
        {
            result = r;
            await InvokeAsync(StateHasChanged);
            return;
        }
        // Selecting the saved head reloads it from the repository, unless its ID equals the
        // current selection, which the setter skips.
        Selected = r.Value;
        await listUpdate();
        await InvokeAsync(StateHasChanged);
    }
}
