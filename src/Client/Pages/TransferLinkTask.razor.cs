/*
 * Loads a transfer task by the route id, then lets the user link one transfer to it after entering
 * a PIN. After the task loads, OnInitializedAsync builds an And filter on the task's pay system
 * and currency. select checks the clicked transfer, records the choice or a refusal in selected
 * and response, and opens the PIN dialog. linkTransfer then sends the link request for the stored
 * selection. If loading fails, task stays null, no filter is built and the title shows the raw id.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using manager.client.Shared;
using QueryDesignerCore;
using shared;
using templates;

namespace manager.client.Pages
{
#nullable disable
    [Route("/transferlinktask/{id}")]
    public partial class TransferLinkTask : ComponentBase, IDisposable
    {
        /// <summary>
        /// Route value, parsed with int.Parse in getTask; a non-numeric id throws there, is caught
        /// and only logged.
        /// </summary>
        [Parameter]
        public string id { get; set; }
        [Inject]
        private IJSRuntime jsRuntime { get; set; }
        
        [Inject]
        private LocalStorage storage { get; set; }
        [Inject]
        private IManagerRepository repository { get; set; }
        /// <summary>
        /// May never be assigned, so Dispose reaches it through a null-conditional call.
        /// </summary>
        TransferList list;
        TransferTask task;
        TreeFilter treeFilter;

        DialogPIN dlgLinkTransferPin;
        private Transfer selected { get; set; }
        /// <summary>
        /// Last outcome shared by select and linkTransfer.
        /// </summary>
        private Result<TransferTask> response { get; set; }
        public void Dispose()
        {
            list?.Dispose();
        }

        protected override async Task OnInitializedAsync()
        {
            await getTask();
            if (task != null)
            {
                // Built only after a successful load because it reads the task's fields; both
                // equality conditions must hold for a match.
                treeFilter = new TreeFilter
                {
                    OperatorType = TreeFilterType.And,
                    Operands = new()
                    {
                        new TreeFilter
                        {
                            Field = nameof(TransferTask.PaySystemID),
                            FilterType = WhereFilterType.Equal,
                            Value = task.PaySystemID
                        },
                        new TreeFilter
                        {
                            Field = nameof(TransferTask.CurrencyID),
                            FilterType = WhereFilterType.Equal,
                            Value = task.CurrencyID
                        }
                    }
                };

            }
            await base.OnInitializedAsync();
        }
        private async Task select(Transfer transfer)
        {
            if(transfer.TaskID != null)
            {
                response = new()
                {
                    Code = -15,
                    Description = $"Эта операция уже привязана к задаче {transfer.TaskID}"
                };
                selected = null;
            }
            else
            {
                selected = transfer;
                response = null;
            }
            // The dialog opens even when the transfer is refused, so the error in response is
            // shown inside it; selected is cleared then, so no earlier choice can be linked.
            await dlgLinkTransferPin.Open();
        }

        async Task<Result> linkTransfer(string PIN)
        {
            // A refused click leaves nothing selected; its refusal stays the answer.
            if (selected == null)
                return response;
            try
            {
                // The repository result replaces any earlier refusal; on success the page
                // navigates back.
                response = await repository.LinkTransfer(selected.ID, task.ID, PIN);
                if (response.Success)
                    repository.GoBack();
            }
            catch (Exception ex)
            {
                // Wrapping the exception in a Result means the caller still gets a response
                // instead of an exception.
                response = new(ex);
            }
            return response;
        }
        string taskTitle()
        {
            // Until the task loads, the title is just the id from the route.
            return task == null ? id
                : task.PublicID + " статус задачи " + task.State.ToText();
        }

        protected async Task getTask()
        {
            try
            {
                Result<TransferTask> res = await repository.GetTask(int.Parse(id));

                // Only code 0 counts as success; StateHasChanged re-renders with the loaded task.
                if (res.Code == 0)
                {
                    task = res.Value;
                    StateHasChanged();
                }
                else
                {
                    // Failure is only written to the console, and task keeps its previous value.
                    Console.WriteLine(res.Description);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
