/*
 * Offers the state transitions available for a task as buttons and applies the chosen one after a
 * PIN prompt. On each parameter update it asks the repository for the next states. A button click
 * records the target state and opens the PIN dialog. The dialog's submit calls the repository to
 * change the state, replaces the buttons with the returned next states and notifies the parent.
 * Errors from either call are shown through answer in ErrorResultMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using manager.client.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using shared;
using templates;

namespace manager.client.Shared;

public class TaskStateEdit : ComponentBase
{
    [Parameter] public Func<Task> OnStateChanged { get; set; }
    [Parameter] public TransferTask Task { get; set; }

    [Inject] IJSRuntime jsRuntime { get; set; }
    [Inject] IManagerRepository repository { get; set; }

    string modalWrap { get; set; }
    IEnumerable<TransferTaskStates> nextStates { get; set; }
    /// <summary>
    /// Holds the last failing next-states result or the last change-state result.
    /// ErrorResultMessage receives it on every render, including as null before any call has been
    /// made.
    /// </summary>
    Result<IEnumerable<TransferTaskStates>> answer { get; set; }
    /// <summary>
    /// Set before the dialog opens, so the dialog's content fragment shows the state being chosen.
    /// </summary>
    TransferTaskStates newState { get; set; }
    DialogPIN dlgPIN { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With no transitions, an empty span is rendered instead of the button container.
        if (nextStates == null || !nextStates.Any())
        {
            builder.AddMarkupContent(0, "<span></span>");
        }
        else
        {
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "exchange-manage-actions");
            foreach (var state in nextStates)
            {
                builder.OpenElement(3, "button");
                builder.AddAttribute(4, "type", "button");
                builder.AddAttribute(5, "class", "btn btn-primary mt-2");
                // Each lambda captures that pass's state, so a button always passes the same state
                // it is labelled with.
                builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await changeState(state)));
                builder.AddContent(7, state.ToText());
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenComponent<ErrorResultMessage>(8);
        builder.AddComponentParameter(9, "Response", answer);
        builder.AddComponentParameter(10, "Css", "my-3");
        builder.CloseComponent();
        builder.AddMarkupContent(11, "\n\n");

        builder.OpenComponent<DialogPIN>(12);
        builder.AddComponentParameter(13, "ID", "Task");
        builder.AddComponentParameter(14, "OnSubmit", new Func<string, Task<Result>>(pinSubmit));
        // The fragments are rebuilt on each render, so the heading and content read the current
        // Task and newState.
        builder.AddAttribute(15, "HeadLine", (RenderFragment)(headline =>
        {
            headline.AddMarkupContent(16, "\n        Введите PIN для задачи ");
            headline.AddContent(17, Task?.ID);
        }));
        builder.AddAttribute(18, "Content", (RenderFragment)(content =>
        {
            content.OpenElement(19, "p");
            content.AddAttribute(20, "class", "dlg-main");
            content.AddMarkupContent(21, "Новый статус: ");
            content.AddContent(22, newState.ToText());
            content.CloseElement();
            if (Task != null)
            {
                content.OpenElement(23, "p");
                content.AddAttribute(24, "class", "dlg-desc");
                content.AddContent(25, Task.Source?.Record);
                content.AddContent(26, " ");
                content.OpenElement(27, "span");
                content.AddContent(28, MoneyHtml.Html(new Money(Task.SumSource, Task.CurrencyID, Task.Currency), MoneyFormatVariants.Pay, true));
                content.CloseElement();
                content.CloseElement();
                content.AddMarkupContent(29, "\n            ");
                content.OpenElement(30, "p");
                content.AddAttribute(31, "class", "dlg-desc");
                content.AddContent(32, Task.Dest?.Record);
                content.AddContent(33, " ");
                content.OpenElement(34, "span");
                content.AddContent(35, MoneyHtml.Html(new Money(Task.SumDest, Task.CurrencyID, Task.Currency), MoneyFormatVariants.Pay, true));
                content.CloseElement();
                content.CloseElement();
            }
        }));
        // DialogPIN is rendered whatever nextStates holds, so the reference is captured on any
        // render, not only when buttons exist.
        builder.AddComponentReferenceCapture(36, value => dlgPIN = (DialogPIN)value);
        builder.CloseComponent();
    }

    protected override async Task OnParametersSetAsync()
    {
        if (Task != null)
        {
            // Runs on every parameter set, so a new Task refetches its transitions.
            var res = await repository.TaskGetNextStates(Task?.ID);
            // On a non-zero code the buttons are dropped and the error is shown through answer.
            if (res.Code == 0)
            {
                nextStates = res.Value;
                StateHasChanged();
            }
            else
            {
                nextStates = null;
                answer = res;
            }
        }
    }

    async Task changeState(TransferTaskStates newstate)
    {
        newState = newstate;
        await dlgPIN.Open();
    }

    async Task<Result> pinSubmit(string PIN)
    {
        // The PIN goes to the repository together with the task ID and the stored newState. The
        // result both feeds the error display and is returned to the dialog as its OnSubmit
        // result.
        answer = await repository.TaskChangeState(Task?.ID, newState, PIN);
        if (answer.Success)
        {
            // On success the returned value becomes the new set of buttons and the parent is told.
            // On failure the old buttons stay.
            nextStates = answer.Value;
            OnStateChanged?.Invoke();
        }
        // Requested through InvokeAsync because this method is entered from the dialog's callback
        // rather than from an event handler of this component.
        await InvokeAsync(StateHasChanged);
        return answer;
    }

}
