/*
 * Code-behind for a popup that shows one cost calculation line: Open stores the line, makes it
 * visible and asks Blazor to re-render.
 */
using Microsoft.AspNetCore.Components;

using shared;

namespace manager.client.Shared
{
    public partial class CostLineInfo
    {
        [Inject]
        LocalStorage storage { get; set; }


        CostCalculationLine line;
        bool visible = false;

        public async Task Open(CostCalculationLine line)
        {
            this.line = line;
            visible = true;
            StateHasChanged();
        }

    }
}
