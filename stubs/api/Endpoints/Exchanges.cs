// Stand-in for the API server: the endpoints of the exchanges pages.
using shared;
using shared.PFST;

namespace api
{
    public static class ExchangesEndpoints
    {
        /// <summary>States an exchange does not leave; the active list leaves them out.</summary>
        static readonly ExchangeStates[] finalStates =
        {
            ExchangeStates.Finally, ExchangeStates.WithdrawFinish, ExchangeStates.WithdrawFinish_Cancel,
            ExchangeStates.PayFinish_Cancel, ExchangeStates.CancelFinish_ts, ExchangeStates.Failed,
            ExchangeStates.AbortedByUser, ExchangeStates.AbortedBySystem
        };

        /// <summary>
        /// The client sends these two changes with the fixed PIN "00" (taking an exchange to manual
        /// handling, confirming a verification), so they go without a PIN check.
        /// </summary>
        static readonly ExchangeStates[] withoutPin = { ExchangeStates.Manual, ExchangeStates.AuthenticationSuccess };

        /// <summary>Record types behind the link types that /link/{type}/{id} shows.</summary>
        static readonly Dictionary<ObjectLinkTypes, Type> linkTypes = new Dictionary<ObjectLinkTypes, Type>
        {
            { ObjectLinkTypes.Account, typeof(PaySysAccount) },
            { ObjectLinkTypes.Client, typeof(Client) },
            { ObjectLinkTypes.Course, typeof(Course) },
            { ObjectLinkTypes.Transfer, typeof(Transfer) },
            { ObjectLinkTypes.Exchange, typeof(Exchange) },
            { ObjectLinkTypes.Task, typeof(TransferTask) },
            { ObjectLinkTypes.BalanceAdjustment, typeof(BalanceAdjustment) },
            { ObjectLinkTypes.Comment, typeof(Review) },
            { ObjectLinkTypes.Dividend, typeof(AccrualDividend) },
            { ObjectLinkTypes.ProfitСalculation, typeof(CostCalculation) }
        };

        public static void MapExchanges(this WebApplication app, Store store, Account account)
        {
            app.MapPost("api/exchanges", async (HttpRequest request) =>
            {
                var settings = await Answer.Body<PFSTSettings>(request);
                return Answer.Ok(settings.Apply(store.List<Exchange>().Select(e => Fill(store, e)).ToList()));
            });
            app.MapGet("api/exchanges/active", () =>
                Answer.Bare(store.List<Exchange>().Where(e => !finalStates.Contains(e.State)).Select(e => Fill(store, e)).ToList()));
            app.MapGet("api/exchanges/{id:int}", (int id) => Answer.Found(Fill(store, store.Find<Exchange>(id))));
            app.MapGet("api/exchanges/manage/{id:int}", (int id) => Answer.Bare(Manage(store, id)));
            app.MapGet("api/exchanges/changestate/{id:int}", (int id, ExchangeStates state, string pin, HttpRequest request) =>
            {
                var exchange = store.Find<Exchange>(id);
                if (exchange == null)
                    return Answer.Bare(new ExchangeManage { Code = (ExchangeCreateCodes)404, Description = "Обмен не найден" });
                if (!withoutPin.Contains(state))
                {
                    var check = account.CheckPin(pin);
                    if (!check.Success)
                        return Answer.Bare(new ExchangeManage { Code = (ExchangeCreateCodes)check.Code, Description = check.Description });
                }
                if (!NextActions(exchange.State).Contains(state))
                    return Answer.Bare(new ExchangeManage
                    {
                        Code = (ExchangeCreateCodes)409,
                        Description = $"Переход из состояния «{exchange.State.ToText()}» в «{state.ToText()}» не разрешен"
                    });
                lock (exchange)
                {
                    exchange.State = state;
                    exchange.StateStamp = DateTime.UtcNow;
                    (exchange.StateLines ??= new List<ExchangeStateLine>()).Add(new ExchangeStateLine
                    {
                        Stamp = exchange.StateStamp,
                        State = state,
                        StateDescription = "Изменено менеджером " + account.User(request).Name
                    });
                    // Taking an exchange to manual handling binds it to the operator who took it.
                    if (state == ExchangeStates.Manual)
                        exchange.Manager = store.List<Client>().FirstOrDefault(c => c.Own && c.Name == account.User(request).Name) ?? exchange.Manager;
                }
                return Answer.Bare(Manage(store, id));
            });
            app.MapGet("api/exchanges/clearmanager/{id:int}", (int id) =>
            {
                var exchange = store.Find<Exchange>(id);
                if (exchange == null)
                    return Answer.Fail<Exchange>(404, "Обмен не найден");
                exchange.Manager = null;
                return Answer.Ok(Fill(store, exchange));
            });
            app.MapPost("api/exchanges/updatedescription/{id:int}", async (int id, HttpRequest request) =>
            {
                var exchange = store.Find<Exchange>(id);
                if (exchange == null)
                    return Answer.Fail<string>(404, "Обмен не найден");
                exchange.Description = await Answer.Body<string>(request);
                return Answer.Ok(exchange.Description);
            });
            app.MapGet("api/exchanges/profit/{id:int}", (int id) =>
            {
                var exchange = store.Find<Exchange>(id);
                return exchange?.Profit == null ? Answer.Fail<ExchangeProfit>(404, "Расчет прибыли не найден") : Answer.Ok(exchange.Profit);
            });
            app.MapGet("api/exchanges/recalcbyouttasks/{id:int}", (int id) =>
            {
                var exchange = Fill(store, store.Find<Exchange>(id));
                if (exchange == null)
                    return Answer.Fail<Exchange>(404, "Обмен не найден");
                // The sum sent to the client becomes what its live outgoing tasks deliver.
                var outTasks = exchange.TransferTasks.Where(t => !t.Deleted && TransferTask.OutTypes.Contains(t.Type)
                    && t.State != TransferTaskStates.CanceledBefore && t.State != TransferTaskStates.CanceledAfterFail
                    && t.State != TransferTaskStates.CanceledBySystem).ToList();
                if (outTasks.Count == 0)
                    return Answer.Fail<Exchange>(400, "У обмена нет задач отправки");
                exchange.OutSumValue = outTasks.Sum(t => t.SumDest);
                return Answer.Ok(exchange);
            });
            app.MapGet("api/courses/direction", (CurrencyIds source, CurrencyIds dest) =>
            {
                var course = store.List<Course>().FirstOrDefault(c => c.FromID == source && c.ToID == dest);
                if (course == null)
                    return Answer.Fail<CourseCalc>(404, "Направление не найдено");
                var rates = new CourseRates(store);
                return Answer.Ok(new CourseCalc
                {
                    Course = course,
                    Source = new CourseCalcSide { Info = rates.Info(source) },
                    Dest = new CourseCalcSide { Info = rates.Info(dest) }
                });
            });
            app.MapGet("api/blacklist/exchangeblacknotes/{id:int}", (int id) =>
            {
                var exchange = store.Find<Exchange>(id);
                return exchange == null ? Answer.Fail<List<OuterBlackList>>(404, "Обмен не найден") : Answer.Ok(exchange.BlackNotes ?? new List<OuterBlackList>());
            });
            app.MapPost("api/blacklist/insert", async (HttpRequest request) =>
            {
                var record = await Answer.Body<BlackListExchange>(request);
                var exchange = Fill(store, store.Find<Exchange>(record.ExchangeID));
                if (exchange == null)
                    return Answer.Fail<List<BlackList>>(404, "Обмен не найден");
                if (string.IsNullOrWhiteSpace(record.Description))
                    return Answer.Fail<List<BlackList>>(400, "Укажите причину");
                var manager = store.List<Client>().FirstOrDefault(c => c.Own && c.Name == account.User(request).Name);
                BlackList entry() => new BlackList { Stamp = DateTime.UtcNow, ExchangeID = exchange.ID, Description = record.Description, ManagerID = manager?.ID };
                // One entry for the client with the exchange's address, one for each account the
                // client paid from or is paid to, one for each contact.
                var entries = new List<BlackList>();
                var client = entry();
                client.ClientID = exchange.ClientID;
                client.IPAddr = exchange.ClientAddress?.IPAddr;
                entries.Add(client);
                foreach (var task in exchange.TransferTasks.Where(t => !t.Deleted))
                {
                    var accountId = TransferTask.OutTypes.Contains(task.Type) ? task.DestID : task.SourceID;
                    if (accountId != null && store.Find<PaySysAccount>(accountId.Value)?.ClientID == exchange.ClientID
                        && !entries.Any(e => e.AccountID == accountId))
                    {
                        var line = entry();
                        line.AccountID = accountId;
                        entries.Add(line);
                    }
                }
                foreach (var contact in exchange.Contacts ?? exchange.Client?.Contacts ?? new List<ClientContact>())
                {
                    var line = entry();
                    line.Contact = contact.Presentation;
                    entries.Add(line);
                }
                foreach (var line in entries)
                    store.Save(line);
                return Answer.Ok(entries);
            });
            app.MapGet("api/support/link/{type:int}/{id}", (int type, string id) =>
            {
                if (!linkTypes.TryGetValue((ObjectLinkTypes)type, out var recordType) || !long.TryParse(id, out var key))
                    return Results.NotFound();
                var record = typeof(Store).GetMethod(nameof(Store.Find)).MakeGenericMethod(recordType).Invoke(store, new object[] { key });
                if (record is Exchange exchange)
                    Fill(store, exchange);
                return record == null ? Results.NotFound() : Answer.Bare(record);
            });
        }

        /// <summary>
        /// The states the manage page offers from a state: none from a final one; verification
        /// passed or manual handling while a verification waits; payment, the end of the payout,
        /// a stop or a failure in manual handling; back to manual or on from a stop; else manual
        /// handling, a stop or a failure.
        /// </summary>
        public static List<ExchangeStates> NextActions(ExchangeStates state)
        {
            if (finalStates.Contains(state))
                return new List<ExchangeStates>();
            switch (state)
            {
                case ExchangeStates.AuthenticationRequired:
                case ExchangeStates.AuthPhoto:
                    return new List<ExchangeStates> { ExchangeStates.AuthenticationSuccess, ExchangeStates.Manual, ExchangeStates.Blocked };
                case ExchangeStates.Manual:
                    return new List<ExchangeStates> { ExchangeStates.Recheck, ExchangeStates.WithdrawFinish, ExchangeStates.Stopped, ExchangeStates.Failed };
                case ExchangeStates.Stopped:
                    return new List<ExchangeStates> { ExchangeStates.Manual, ExchangeStates.Recheck, ExchangeStates.Failed };
                default:
                    return new List<ExchangeStates> { ExchangeStates.Manual, ExchangeStates.Stopped, ExchangeStates.Failed };
            }
        }

        static ExchangeManage Manage(Store store, int id)
        {
            var exchange = Fill(store, store.Find<Exchange>(id));
            if (exchange == null)
                return new ExchangeManage { Code = (ExchangeCreateCodes)404, Description = "Обмен не найден" };
            return new ExchangeManage { Exchange = exchange, NextActions = NextActions(exchange.State) };
        }

        /// <summary>
        /// Joins the records an exchange names by id: currencies, pay systems, client, manager, and
        /// its transfer tasks with their accounts and transfers.
        /// </summary>
        public static Exchange Fill(Store store, Exchange exchange)
        {
            if (exchange == null)
                return null;
            exchange.InCurrency = store.Find<Currency>((long)exchange.InCurrencyID);
            exchange.OutCurrency = store.Find<Currency>((long)exchange.OutCurrencyID);
            exchange.InPaySystem = store.Find<PaySysInfo>((long)exchange.InPaySystemID);
            exchange.OutPaySystem = store.Find<PaySysInfo>((long)exchange.OutPaySystemID);
            exchange.Client = store.Find<Client>(exchange.ClientID);
            if (exchange.Manager != null)
                exchange.Manager = store.Find<Client>(exchange.Manager.ID) ?? exchange.Manager;
            exchange.TransferTasks = store.List<TransferTask>().Where(t => t.ExchangeID == exchange.ID).ToList();
            foreach (var task in exchange.TransferTasks)
            {
                task.Currency = store.Find<Currency>((long)task.CurrencyID);
                task.PaySystem = store.Find<PaySysInfo>((long)task.PaySystemID);
                task.Source = task.SourceID == null ? null : store.Find<PaySysAccount>(task.SourceID.Value);
                task.Dest = task.DestID == null ? null : store.Find<PaySysAccount>(task.DestID.Value);
                task.Transfers = store.List<Transfer>().Where(t => t.TaskID == task.ID).ToList();
                foreach (var transfer in task.Transfers)
                {
                    transfer.Currency = store.Find<Currency>((long)transfer.CurrencyID);
                    transfer.Source = transfer.SourceID == null ? null : store.Find<PaySysAccount>(transfer.SourceID.Value);
                    transfer.Dest = transfer.DestID == null ? null : store.Find<PaySysAccount>(transfer.DestID.Value);
                }
            }
            return exchange;
        }
    }
}
