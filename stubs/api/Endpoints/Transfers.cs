// Stand-in for the API server: the endpoints of the transfers pages (transfers, transfer tasks and
// the accounts a task may use). Records are answered as copies with their linked records filled in.
using System.Net;
using System.Text;
using shared;
using shared.PFST;
using templates;

namespace api
{
    public static class TransfersEndpoints
    {
        /// <summary>The states a task may be moved to from each state; a final state has none.</summary>
        static readonly Dictionary<TransferTaskStates, TransferTaskStates[]> nextStates = new Dictionary<TransferTaskStates, TransferTaskStates[]>
        {
            [TransferTaskStates.Draft] = new[] { TransferTaskStates.Created, TransferTaskStates.CanceledBefore },
            [TransferTaskStates.Created] = new[] { TransferTaskStates.Enqueued, TransferTaskStates.Pending, TransferTaskStates.lockedForSender, TransferTaskStates.CanceledBefore },
            [TransferTaskStates.Created_ts] = new[] { TransferTaskStates.Enqueued, TransferTaskStates.Pending, TransferTaskStates.lockedForSender, TransferTaskStates.CanceledBefore },
            [TransferTaskStates.Enqueued] = new[] { TransferTaskStates.InProcess, TransferTaskStates.Pending, TransferTaskStates.lockedForSender, TransferTaskStates.CanceledBefore },
            [TransferTaskStates.Pending] = new[] { TransferTaskStates.Enqueued, TransferTaskStates.lockedForSender, TransferTaskStates.CanceledBefore },
            [TransferTaskStates.lockedForSender] = new[] { TransferTaskStates.InProcess, TransferTaskStates.Completed, TransferTaskStates.Pending },
            [TransferTaskStates.InProcess] = new[] { TransferTaskStates.Completed, TransferTaskStates.Pending, TransferTaskStates.CanceledAfterFail },
            [TransferTaskStates.InProcessInput] = new[] { TransferTaskStates.Completed, TransferTaskStates.Pending, TransferTaskStates.CanceledAfterFail },
            [TransferTaskStates.Completed] = new[] { TransferTaskStates.FinishedPositive, TransferTaskStates.FinishedIndifferent },
        };

        static readonly TransferTaskStates[] finalStates =
        {
            TransferTaskStates.FinishedPositive, TransferTaskStates.FinishedPositive_TS, TransferTaskStates.FinishedIndifferent,
            TransferTaskStates.FinishedIndifferent_TS, TransferTaskStates.CanceledBefore, TransferTaskStates.CanceledAfterFail,
            TransferTaskStates.CanceledBySystem
        };

        static IEnumerable<TransferTaskStates> next(TransferTask task) =>
            nextStates.TryGetValue(task.State, out var states) ? states : Array.Empty<TransferTaskStates>();

        public static void MapTransfers(this WebApplication app, Store store, Account account)
        {
            // Tasks whose sum is blocked in the reserve: at start the outgoing tasks still running.
            var blocked = new HashSet<int>(store.List<TransferTask>()
                .Where(t => TransferTask.OutTypes.Contains(t.Type) && !finalStates.Contains(t.State)).Select(t => t.ID));

            // Transfers
            app.MapPost("api/transfers", async (HttpRequest request) =>
            {
                var settings = await Answer.Body<PFSTSettings>(request);
                return Answer.Ok(settings.Apply(store.List<Transfer>().Select(t => FullTransfer(store, t, true)).ToList()));
            });
            app.MapGet("api/transfers/{id:int}", (int id) => Answer.Found(FullTransfer(store, store.Find<Transfer>(id), true)));
            app.MapGet("api/accounts/transferinfohtml/{id:int}", (int id, bool? update) =>
            {
                var transfer = FullTransfer(store, store.Find<Transfer>(id), false);
                return Results.Content(RawHistory(transfer, update == true), "text/html", Encoding.UTF8);
            });
            app.MapPost("api/transfers/createupdate", async (HttpRequest request, string pin) =>
            {
                var transfer = await Answer.Body<Transfer>(request);
                var check = account.CheckPin(pin);
                if (check.Fail)
                    return Answer.Fail<Transfer>(check.Code, check.Description);
                if (string.IsNullOrWhiteSpace(transfer.OperationID))
                    return Answer.Fail<Transfer>(-2001, "Не указан ID операции");
                if (transfer.SumDest <= 0)
                    return Answer.Fail<Transfer>(-2002, "Не указана сумма получения");
                if (transfer.SumSource > 0 && transfer.SumSource < transfer.SumDest)
                    return Answer.Fail<Transfer>(-2000, "Сумма отправки не может быть меньше суммы получения");
                if (transfer.TaskID != null && store.Find<TransferTask>(transfer.TaskID.Value) == null)
                    return Answer.Fail<Transfer>(404, $"Задача {transfer.TaskID} не найдена");
                if (transfer.SumSource == 0)
                    transfer.SumSource = transfer.SumDest;
                transfer.Currency = null;
                transfer.PaySystem = null;
                transfer.Source = null;
                transfer.Dest = null;
                transfer.Task = null;
                return Answer.Ok(FullTransfer(store, store.Save(transfer), true));
            });
            app.MapGet("api/transfers/manualstate/{id:int}", (int id, TransferStates state, string pin) =>
            {
                var check = account.CheckPin(pin);
                if (check.Fail)
                    return Answer.Fail<Transfer>(check.Code, check.Description);
                var transfer = store.Find<Transfer>(id);
                if (transfer == null)
                    return Answer.Fail<Transfer>(404, $"Операция {id} не найдена");
                transfer.State = state;
                return Answer.Ok(FullTransfer(store, transfer, true));
            });

            // Tasks
            app.MapGet("api/transfertask/{id:int}", (int id) => Answer.Found(FullTask(store, store.Find<TransferTask>(id))));
            app.MapGet("api/transfertask/getnextstates/{id:int}", (int id) =>
            {
                var task = store.Find<TransferTask>(id);
                return task == null ? Answer.Fail<List<TransferTaskStates>>(404, $"Задача {id} не найдена") : Answer.Ok(next(task).ToList());
            });
            app.MapGet("api/transfertask/changestate/{id:int}", (int id, TransferTaskStates state, string pin) =>
            {
                var check = account.CheckPin(pin);
                if (check.Fail)
                    return Answer.Fail<List<TransferTaskStates>>(check.Code, check.Description);
                var task = store.Find<TransferTask>(id);
                if (task == null)
                    return Answer.Fail<List<TransferTaskStates>>(404, $"Задача {id} не найдена");
                if (!next(task).Contains(state))
                    return Answer.Fail<List<TransferTaskStates>>(-3, $"Переход из статуса \"{task.State.ToText()}\" в \"{state.ToText()}\" недопустим");
                SetState(task, state, "Статус изменен менеджером");
                if (finalStates.Contains(state))
                    blocked.Remove(task.ID);
                return Answer.Ok(next(task).ToList());
            });
            app.MapGet("api/transfertask/getblocking/{id:int}", (int id) =>
            {
                var task = store.Find<TransferTask>(id);
                if (task == null)
                    return Answer.Fail<BlockReserveSum>(404, $"Задача {id} не найдена");
                return blocked.Contains(id) ? Answer.Ok(new BlockReserveSum()) : Answer.Fail<BlockReserveSum>(-2, "Сумма не блокирована");
            });
            app.MapGet("api/transfertask/blocksum/{id:int}", (int id) =>
            {
                var task = store.Find<TransferTask>(id);
                if (task == null)
                    return Answer.Fail<BlockReserveSum>(404, $"Задача {id} не найдена");
                if (finalStates.Contains(task.State))
                    return Answer.Fail<BlockReserveSum>(-2, "Задача завершена, сумма не блокируется");
                blocked.Add(id);
                return Answer.Ok(new BlockReserveSum());
            });
            app.MapGet("api/transfertask/unblocksum/{id:int}", (int id) =>
            {
                if (store.Find<TransferTask>(id) == null)
                    return Answer.Fail<BlockReserveSum>(404, $"Задача {id} не найдена");
                blocked.Remove(id);
                return Answer.Fail<BlockReserveSum>(-2, "Сумма не блокирована");
            });
            app.MapGet("api/transfertask/nocommission/{id:int}", (int id) =>
            {
                var task = store.Find<TransferTask>(id);
                if (task == null)
                    return Answer.Fail<TransferTask>(404, $"Задача {id} не найдена");
                // The payment system's fee is left to the client: we send only what the client gets.
                task.SumSource = task.SumDest;
                AddLine(task, task.State, "Комиссия отнесена на клиента");
                return Answer.Ok(FullTask(store, task));
            });
            app.MapGet("api/transfertask/copy/{id:int}", (int id) =>
            {
                var task = store.Find<TransferTask>(id);
                if (task == null)
                    return Answer.Fail<TransferTask>(404, $"Задача {id} не найдена");
                var copy = Json.Read<TransferTask>(Json.Write(task));
                copy.ID = 0;
                copy.Transfers = null;
                copy.StateLines = null;
                SetState(copy, TransferTaskStates.Created, $"Копия задачи {id}");
                return Answer.Ok(FullTask(store, store.Save(copy)));
            });
            app.MapGet("api/transfertask/fillsource/{id:int}", (int id) => FillAccount(store, id, true));
            app.MapGet("api/transfertask/filldest/{id:int}", (int id) => FillAccount(store, id, false));
            app.MapPost("api/transfertask/changesource/{id:int}", async (HttpRequest request, int id, string pin) =>
                ChangeAccount(store, account, id, pin, await Answer.Body<PaySysAccount>(request), true));
            app.MapPost("api/transfertask/changedestination/{id:int}", async (HttpRequest request, int id, string pin) =>
                ChangeAccount(store, account, id, pin, await Answer.Body<PaySysAccount>(request), false));
            app.MapGet("api/transfertask/changemanagedsource/{id:int}", (int id, int accountid, string pin) =>
                ChangeManaged(store, account, id, accountid, pin, true));
            app.MapGet("api/transfertask/changemanageddest/{id:int}", (int id, int accountid, string pin) =>
                ChangeManaged(store, account, id, accountid, pin, false));
            app.MapGet("api/accounts/sourcesfortask/{id:int}", (int id) => ManagedForTask(store, id, true));
            app.MapGet("api/accounts/destsfortask/{id:int}", (int id) => ManagedForTask(store, id, false));
            app.MapGet("api/transfertask/linktask/{transferId:int}/{taskId:int}", (int transferId, int taskId, string pin) =>
            {
                var check = account.CheckPin(pin);
                if (check.Fail)
                    return Answer.Fail<TransferTask>(check.Code, check.Description);
                var transfer = store.Find<Transfer>(transferId);
                var task = store.Find<TransferTask>(taskId);
                if (transfer == null || task == null)
                    return Answer.Fail<TransferTask>(404, transfer == null ? $"Операция {transferId} не найдена" : $"Задача {taskId} не найдена");
                if (transfer.TaskID != null)
                    return Answer.Fail<TransferTask>(-15, $"Эта операция уже привязана к задаче {transfer.TaskID}");
                if (transfer.PaySystemID != task.PaySystemID || transfer.CurrencyID != task.CurrencyID)
                    return Answer.Fail<TransferTask>(-16, "Платежная система или валюта операции не совпадает с задачей");
                transfer.TaskID = taskId;
                AddLine(task, task.State, $"Привязана операция {transfer.OperationID}");
                return Answer.Ok(FullTask(store, task));
            });
            app.MapGet("api/transfertask/unlinktask/{transferId:int}", (int transferId, string pin) =>
            {
                var check = account.CheckPin(pin);
                if (check.Fail)
                    return Answer.Fail<TransferTask>(check.Code, check.Description);
                var transfer = store.Find<Transfer>(transferId);
                if (transfer == null)
                    return Answer.Fail<TransferTask>(404, $"Операция {transferId} не найдена");
                if (transfer.TaskID == null)
                    return Answer.Fail<TransferTask>(-17, "Операция не привязана к задаче");
                var task = store.Find<TransferTask>(transfer.TaskID.Value);
                transfer.TaskID = null;
                if (task == null)
                    return Answer.Fail<TransferTask>(404, "Задача операции не найдена");
                AddLine(task, task.State, $"Отвязана операция {transfer.OperationID}");
                return Answer.Ok(FullTask(store, task));
            });
        }

        static void SetState(TransferTask task, TransferTaskStates state, string description)
        {
            task.State = state;
            task.Stamp = DateTime.UtcNow;
            AddLine(task, state, description);
        }

        static void AddLine(TransferTask task, TransferTaskStates state, string description) =>
            (task.StateLines ??= new List<TransferTaskStateLine>()).Add(new TransferTaskStateLine { Stamp = DateTime.UtcNow, State = state, Description = description });

        /// <summary>Creates an empty account of the task's payment system and currency for its missing side.</summary>
        static IResult FillAccount(Store store, int id, bool source)
        {
            var task = store.Find<TransferTask>(id);
            if (task == null)
                return Answer.Fail<PaySysAccount>(404, $"Задача {id} не найдена");
            if ((source ? task.SourceID : task.DestID) != null)
                return Answer.Fail<PaySysAccount>(-4, source ? "Отправитель задачи уже указан" : "Получатель задачи уже указан");
            var created = store.Save(new PaySysAccount { PaySystemID = task.PaySystemID, CurrencyID = task.CurrencyID });
            if (source)
                task.SourceID = created.ID;
            else
                task.DestID = created.ID;
            return Answer.Ok(FullAccount(store, created));
        }

        /// <summary>
        /// Puts the posted account on the task's side: the stored account with the same payment
        /// system, currency and record, else a new one.
        /// </summary>
        static IResult ChangeAccount(Store store, Account account, int id, string pin, PaySysAccount posted, bool source)
        {
            var check = account.CheckPin(pin);
            if (check.Fail)
                return Answer.Fail<TransferTask>(check.Code, check.Description);
            var task = store.Find<TransferTask>(id);
            if (task == null)
                return Answer.Fail<TransferTask>(404, $"Задача {id} не найдена");
            if (posted == null || string.IsNullOrWhiteSpace(posted.Record))
                return Answer.Fail<TransferTask>(-5, "Не указан реквизит счета");
            var found = store.List<PaySysAccount>().FirstOrDefault(a => a.PaySystemID == posted.PaySystemID && a.CurrencyID == posted.CurrencyID
                && a.Record == posted.Record && a.SubRecord == posted.SubRecord);
            if (found == null)
            {
                posted.ID = 0;
                posted.PaySystem = null;
                posted.Currency = null;
                posted.Client = null;
                found = store.Save(posted);
            }
            if (source)
                task.SourceID = found.ID;
            else
                task.DestID = found.ID;
            AddLine(task, task.State, (source ? "Сменен отправитель: " : "Сменен получатель: ") + found.Record);
            return Answer.Ok(FullTask(store, task));
        }

        static IResult ChangeManaged(Store store, Account account, int id, int accountId, string pin, bool source)
        {
            var check = account.CheckPin(pin);
            if (check.Fail)
                return Answer.Fail<TransferTask>(check.Code, check.Description);
            var task = store.Find<TransferTask>(id);
            if (task == null)
                return Answer.Fail<TransferTask>(404, $"Задача {id} не найдена");
            var managed = Suitable(store, task).FirstOrDefault(m => m.ID == accountId);
            if (managed == null)
                return Answer.Fail<TransferTask>(-6, $"Счет {accountId} не подходит для задачи");
            if (source)
                task.SourceID = managed.ID;
            else
                task.DestID = managed.ID;
            AddLine(task, task.State, (source ? "Сменен отправитель: " : "Сменен получатель: ") + managed.Name);
            return Answer.Ok(FullTask(store, task));
        }

        static IResult ManagedForTask(Store store, int id, bool source)
        {
            var task = store.Find<TransferTask>(id);
            if (task == null)
                return Answer.Fail<List<PaySysManagedAccount>>(404, $"Задача {id} не найдена");
            return Answer.Ok(Suitable(store, task).Where(m => source ? m.OutActive : m.InActive).ToList());
        }

        /// <summary>Our accounts on the task's payment system in the task's currency (a managed account has its account's ID).</summary>
        static IEnumerable<PaySysManagedAccount> Suitable(Store store, TransferTask task) =>
            store.List<PaySysManagedAccount>().Select(m => FullManaged(store, m))
                .Where(m => m.Account != null && m.Account.PaySystemID == task.PaySystemID && m.Account.CurrencyID == task.CurrencyID);

        static T Copy<T>(T record) => record == null ? default : Json.Read<T>(Json.Write(record));

        public static PaySysAccount FullAccount(Store store, PaySysAccount stored) => LinkAccount(store, Copy(stored));

        /// <summary>Fills the account's pay system, currency and client from their ids.</summary>
        public static PaySysAccount LinkAccount(Store store, PaySysAccount account)
        {
            if (account == null)
                return null;
            account.PaySystem = store.Find<PaySysInfo>((long)account.PaySystemID);
            account.Currency = account.CurrencyID == null ? null : store.Find<Currency>((long)account.CurrencyID.Value);
            account.Client = account.ClientID == null ? null : store.Find<Client>(account.ClientID.Value);
            return account;
        }

        static PaySysAccount AccountOf(Store store, int? id) => id == null ? null : FullAccount(store, store.Find<PaySysAccount>(id.Value));

        static PaySysManagedAccount FullManaged(Store store, PaySysManagedAccount stored)
        {
            var managed = Copy(stored);
            managed.Account = AccountOf(store, managed.Account?.ID ?? managed.ID) ?? managed.Account;
            managed.PaySystem = managed.Account?.PaySystem ?? managed.PaySystem;
            managed.Currency = managed.Account?.Currency ?? managed.Currency;
            managed.Creds = store.Find<PaySysCreds>(managed.CredsID) ?? managed.Creds;
            return managed;
        }

        /// <summary>A copy of the transfer with its currency, pay system, accounts and (with withTask) its task.</summary>
        public static Transfer FullTransfer(Store store, Transfer stored, bool withTask)
        {
            var transfer = Copy(stored);
            if (transfer == null)
                return null;
            transfer.Currency = store.Find<Currency>((long)transfer.CurrencyID);
            transfer.PaySystem = store.Find<PaySysInfo>((long)transfer.PaySystemID);
            transfer.Source = AccountOf(store, transfer.SourceID);
            transfer.Dest = AccountOf(store, transfer.DestID);
            transfer.Task = withTask && transfer.TaskID != null ? Copy(store.Find<TransferTask>(transfer.TaskID.Value)) : null;
            return transfer;
        }

        /// <summary>A copy of the task with its currency, pay system, accounts and the transfers linked to it.</summary>
        public static TransferTask FullTask(Store store, TransferTask stored)
        {
            var task = Copy(stored);
            if (task == null)
                return null;
            task.Currency = store.Find<Currency>((long)task.CurrencyID);
            task.PaySystem = store.Find<PaySysInfo>((long)task.PaySystemID);
            task.Source = AccountOf(store, task.SourceID);
            task.Dest = AccountOf(store, task.DestID);
            task.Transfers = store.List<Transfer>().Where(t => t.TaskID == task.ID).OrderBy(t => t.Stamp)
                .Select(t => FullTransfer(store, t, false)).ToList();
            return task;
        }

        /// <summary>The transfer as the payment system reported it, as an HTML table of its fields.</summary>
        static string RawHistory(Transfer transfer, bool update)
        {
            if (transfer == null)
                return "<div class=\"alert alert-warning\">Операция не найдена</div>";
            string cell(string name, object value) =>
                $"<tr><th>{WebUtility.HtmlEncode(name)}</th><td>{WebUtility.HtmlEncode(value?.ToString() ?? "")}</td></tr>";
            var html = new StringBuilder("<table class=\"table table-sm raw-transfer\">");
            html.Append(cell("Платежная система", transfer.PaySystem?.Name));
            html.Append(cell("ID операции", transfer.OperationID));
            html.Append(cell("Время", transfer.Stamp.ToString("dd.MM.yyyy HH:mm:ss")));
            html.Append(cell("Статус", transfer.State));
            html.Append(cell("Отправитель", transfer.Source?.Record));
            html.Append(cell("Получатель", transfer.Dest?.Record));
            html.Append(cell("Отправлено", $"{transfer.SumSource} {transfer.Currency?.SmallName}"));
            html.Append(cell("Получено", $"{transfer.SumDest} {transfer.Currency?.SmallName}"));
            html.Append(cell("Описание", transfer.Description));
            html.Append(cell(update ? "Запрошено заново" : "Из кэша", DateTime.UtcNow.ToString("dd.MM.yyyy HH:mm:ss")));
            return html.Append("</table>").ToString();
        }
    }
}
