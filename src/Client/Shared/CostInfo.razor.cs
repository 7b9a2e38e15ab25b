/*
 * Shows the cost calculation selected in the cascaded CostBalanceList, with deletion and loading
 * of further lines. When parameters are set and the selection is a cost, the view is cleared and
 * the calculation is loaded. Cost is published only after a render pass has called setFullHeight.
 * Deleting clears the list's selection and refreshes the list. next requests lines after the last
 * loaded line's Stamp and appends them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using manager.client;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using shared;

namespace manager.client.Shared
{
    public partial class CostInfo
    {
        [Inject]
        IJSRuntime jsRuntime { get; set; }
        [Inject]
        LocalStorage storage { get; set; }
        [Inject]
        IManagerRepository repository { get; set; }
        [CascadingParameter] CostBalanceList list { get; set; }
        
        private CostCalculation selected;
        
        public CostCalculation Selected
        {
            get { return selected; }
            set { selected = value; }
        }
                
        CostCalculation Cost { get; set; }
        TaskCompletionSource<bool>? heightSetted { get; set; }
        string? deleteMessage { get; set; }
        CostLineInfo lineInfo;
        protected override async Task OnParametersSetAsync()
        {
            if (this.list?.Selected?.OperationType == ObjectLinkTypes.Cost)
            {
                // Starts a new handshake with OnAfterRenderAsync, so Cost stays null until a
                // render after this point has set the container height.
                heightSetted = new TaskCompletionSource<bool>();
                Cost = null;
                selected = null;
                StateHasChanged();
                selected = await loadCost(this.list.Selected.OperationId);
                // Completes only once OnAfterRenderAsync has run the height call.
                await heightSetted.Task;
                Cost = selected;
                StateHasChanged();
            }
        }
        protected override async Task OnAfterRenderAsync(bool first)
        {            
            Console.WriteLine("Cost OnAfterRenderAsync");
            // Acts only while a handshake is pending, so later renders skip the JavaScript call.
            if (heightSetted!=null && !heightSetted.Task.IsCompleted)
            {
                await jsRuntime.InvokeAsync<decimal>("JsFunctions.setFullHeight", new object[] {"#wrapCostLines", 2});
                heightSetted?.TrySetResult(true);
            }
        }
        private async Task<CostCalculation?> loadCost(int costId)
        {            
            CostCalculation? cost;
            try
            {
                cost = await repository.GetCostCalculation(costId, null, 500);
            }
            catch (Exception e)
            {
                Console.WriteLine("Cost load error " + e.Message);
                cost = null;
            }
            return cost;
        }
        bool deleteCostVisible;
        async Task delete()
        {
            try
            {
                deleteMessage = "";
                if (this.list?.Selected?.OperationType == ObjectLinkTypes.Cost)
                {
                    var result = await repository.CostDelete(list.Selected.OperationId);
                    // Code 0 means the delete succeeded; any other code keeps the dialog state and
                    // stores Description for display.
                    if (result.Code == 0)
                    {
                        deleteCostVisible = false;                        
                        // The selection is cleared before Refresh, because the deleted cost no
                        // longer exists.
                        list.Selected = null;
                        await list.Refresh();
                    }
                    else
                    {
                        deleteMessage = result.Description;
                    }
                }                
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                deleteMessage = e.Message;
            }
            StateHasChanged();
        }

        async Task next()
        {
            try
            {
                // Throws if Cost is null or has no lines; the catch below only logs it.
                var cost = await repository.GetCostCalculation(selected.ID, Cost.Lines.Last().Stamp, null);
                var lines = Cost.Lines.ToList();
                lines.AddRange(cost.Lines);
                // Earlier lines come first, then the new page, and Cost is replaced so the
                // combined list renders.
                cost.Lines = lines;
                Cost = cost;
                StateHasChanged();
            }
            catch (Exception e)
            {
                Console.WriteLine("Cost load error " + e.Message);
            }
        }
    }
}
