/*
 * Code-behind for a dialog that creates a course between two currencies. The currency list loads
 * once on init. Open resets and shows the form. create checks the pair, calls the repository, then
 * navigates to the new course or keeps an error in result.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

using shared;

using templates;

namespace manager.client.Shared
{
    public partial class CourseCreate 
    {

        [Inject]
        IJSRuntime jsRuntime { get; set; }
        [Inject]
        IManagerRepository repository { get; set; }
        [Inject]
        NavigationManager UriHelper { get; set; }

            CurrencyIds from { get; set; } = 0;
            CurrencyIds to { get; set; } = 0;
            bool visible = false;
            Dictionary<CurrencyIds, String> list { get; set; }
            Result result;

        protected override async Task OnInitializedAsync()
        {
            list = await repository.GetCurrencyList(alltypes:false);
        }
        async Task create()
        {
            try
            {
                // Equal currencies are rejected with error 4003 before any repository call,
                // including both still at 0 after Open.
                if (from == to)
                {
                    result = new Result(4003, "Получаемая и отправляемая валюты должны различаться");
                    return;
                }

                // Clears an earlier error so a successful call leaves no stale message.
                result = null;

                var answer = await repository.CourseCreate(from, to);
                if (answer.Success)
                {
                    // Navigation happens only when a successful answer carries a value.
                    if (answer.Value != null)
                        repository.Go($"course/{answer.Value?.ID}");
                }
                else
                    result = new Result(answer, $"Course {from} > {to}");

            }
            catch (Exception ex)
            {
                result = new Result(ex);
            }
            // The early return for equal currencies exits before this re-render.
            await InvokeAsync(StateHasChanged);
        }

        public void Open()
        {
            result = null;
            from = 0;
            to = 0;
            visible = true;
            StateHasChanged();
        }
        void createCancel()
        {
            visible = false;
            StateHasChanged();
        }

    }
}
