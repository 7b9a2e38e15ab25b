/*
 * Drives the program's transfer and task pages against the in-process API and its seeded store,
 * acting as a user would. Each test then checks either the markup or what the store holds
 * afterwards. The pages load and refresh on timers, so the helpers call a component's refresh
 * method by reflection on the renderer's thread and then redraw. They also retry actions whose
 * element was redrawn in between, and wait up to ten seconds for results. Actions that change data
 * go through a PIN dialog found by its element ID; some tests enter a wrong PIN to check that
 * nothing changed. One test wraps the repository in a proxy so that a save fails as it would on a
 * lost connection.
 */
using System.Reflection;
using Bunit;
using Bunit.Rendering;
using manager.client.Pages;
using manager.client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using shared;

namespace manager.tests
{
    public class TransfersTests : PageTest
    {
        /// <summary>
        /// This is the PIN the in-process API accepts; the tests use 0000 as a wrong one.
        /// </summary>
        const string Pin = "1234";

        /// <summary>
        /// Runs one tick of a component's refresh timer on the renderer's thread, then draws the page
        /// again (the timer's own thread cannot draw in a test).
        /// </summary>
        async Task Tick<T, TPage>(IRenderedComponent<T> component, IRenderedComponent<TPage> page) where T : IComponent where TPage : class, IComponent
        {
            // The method is found by name, public or not, on the component's type, and must return
            // a Task. If no such method exists, GetMethod returns null and the call below throws.
            var refresh = typeof(T).GetMethod("refresh", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            // The refresh runs inside InvokeAsync, so it and the state changes it makes happen on
            // the renderer's dispatcher, as the timer's ticks do in the browser.
            await component.InvokeAsync(() => (Task)refresh.Invoke(component.Instance, null));
            // The page is drawn again, and so is each transfer table inside it, so the rows the
            // refresh loaded appear in the markup the test reads.
            page.Render();
            foreach (var table in page.FindComponents<TableTemplate<Transfer>>())
                table.Render();
        }

        /// <summary>
        /// Does a user action again when the page was drawn anew between finding the element and
        /// using it (its loads finish at their own pace); a refused event never reached the handler.
        /// </summary>
        static void Act(Action action)
        {
            // Act makes up to 21 tries. The exception filter lets the exception through once i
            // reaches 20, after about a second of 50 ms pauses. Any other exception ends the loop
            // at once.
            for (var i = 0; ; i++)
            {
                try
                {
                    action();
                    return;
                }
                catch (UnknownEventHandlerIdException) when (i < 20)
                {
                    Thread.Sleep(50);
                }
            }
        }

        /// <summary>Types the PIN into the dialog with that ID and confirms it.</summary>
        static void EnterPin<T>(IRenderedComponent<T> cut, string dialog, string pin) where T : IComponent
        {
            // Both lookups are scoped to the dialog's element ID, so password inputs and primary
            // buttons elsewhere on the page are not touched.
            Act(() => cut.Find($"#{dialog} input[type=password]").Change(pin));
            Act(() => cut.Find($"#{dialog} .btn-primary").Click());
        }

        /// <summary>Waits for what the page shows or sends after its calls to the stand-in.</summary>
        static void Wait<T>(IRenderedComponent<T> cut, Action assertion) where T : IComponent =>
            cut.WaitForAssertion(assertion, TimeSpan.FromSeconds(10));

        /// <summary>Renders a page and waits for its sign-in view to have read the user (it draws the page again).</summary>
        IRenderedComponent<T> Open<T>(Action<ComponentParameterCollectionBuilder<T>> parameters = null) where T : IComponent
        {
            // Render here is PageTest's override, which draws on the renderer's dispatcher so the
            // page's timers run there too.
            var page = parameters == null ? Render<T>() : Render<T>(parameters);
            // Logged stays null until the sign-in view has read the user, so a non-null value
            // means the read is done.
            Wait(page, () => Assert.NotNull(Storage.User.Logged));
            // An empty call through the dispatcher lets the redraw queued by that read finish
            // before the page is returned.
            page.InvokeAsync(() => { }).GetAwaiter().GetResult();
            return page;
        }

        /// <summary>
        /// These read straight from the API's store, not through the program's client, to see what
        /// a page's action actually saved.
        /// </summary>
        TransferTask StoredTask(int id) => Store.Find<TransferTask>(id);
        Transfer StoredTransfer(int id) => Store.Find<Transfer>(id);

        [Fact]
        public async Task TransfersPageListsTheTransfers()
        {
            var page = Open<TransfersPage>();
            // The list loads on its refresh, so one tick runs before the test looks for rows.
            await Tick(page.FindComponent<TransferList>(), page);

            Wait(page, () => Assert.Contains("[C-880101]", page.Markup));
            Assert.Contains("[R-550206]", page.Markup);
            Assert.Contains("Карта USD", page.Markup);
            Assert.NotEmpty(page.FindAll("a[href='/task/201']"));
            // There is one report line per stored transfer: with no filter set, the list shows all
            // of them.
            Assert.Equal(Store.List<Transfer>().Count, page.FindAll("tr.report-line").Count);

            // The task column (int?) is a range from the number typed in: tasks 203 and on.
            var task = page.FindComponents<ColumnTemplate>().First(c => c.Markup.Contains("Задача"));
            Act(() => task.Find("input[type=number]").Change("203"));
            // Ticks until the filtered rows show and the first transfer's row is gone.
            await TickUntil(page, "[f3a1c0de203]", "[C-880101]");
            Assert.DoesNotContain("[C-880101]", page.Markup);
            Assert.Contains("[f3a1c0de203]", page.Markup);
        }

        [Fact]
        public async Task TransfersPageKeepsTheChosenStateWhenOpenedAgain()
        {
            var page = Open<TransfersPage>();
            await Tick(page.FindComponent<TransferList>(), page);
            Wait(page, () => Assert.Contains("[C-880101]", page.Markup));
            // The state column's drop-down is set to Draft by its enum name, which filters the
            // list.
            Act(() => page.FindComponent<ColumnTransferState>().Find("select").Change(TransferStates.Draft.ToString()));
            await TickUntil(page, "[C-880200]", "[C-880101]");
            Assert.DoesNotContain("[C-880101]", page.Markup);

            // Back on the page, the table is still filtered and the drop-down says by what.
            await DisposeComponentsAsync();
            // After the earlier components are disposed, a new page instance opens in the same
            // test services. It must start with the filter the first page chose.
            page = Open<TransfersPage>();
            await TickUntil(page, "[C-880200]", "[C-880101]");
            Assert.DoesNotContain("[C-880101]", page.Markup);
            // The select's value attribute holds the enum name of the kept state.
            Assert.Equal(TransferStates.Draft.ToString(), page.FindComponent<ColumnTransferState>().Find("select").GetAttribute("value"));
        }

        [Fact]
        public async Task TransferPageShowsTheTransferItsTaskAndRawInfo()
        {
            // The id parameter is a string. Transfer 201 is linked to task 201 and exchange 101,
            // as the links checked below show.
            var page = Open<TransferPage>(p => p.Add(x => x.id, "201"));
            await Tick(page, page);
            // The raw info component is loaded by calling its LoadContent directly, on the
            // renderer's thread.
            await page.InvokeAsync(() => page.FindComponent<TransferRawInfo>().Instance.LoadContent());

            Assert.Contains("Поступление по карте", page.Markup);
            Assert.Contains("4276 1600 0000 1111", page.Markup);
            Assert.NotEmpty(page.FindAll("a[href='/task/201']"));
            Assert.NotEmpty(page.FindAll("a[href='/exchange/101']"));
            Assert.Contains("raw-transfer", page.Markup);
        }

        [Fact]
        public async Task TransferPageShowsWhyTheRawInfoDidNotLoad()
        {
            // An id that is not a number makes the raw info load fail. Its panel then shows code
            // -5000, the code a Result built from an exception carries.
            var page = Open<TransferPage>(p => p.Add(x => x.id, "abc"));
            await Tick(page, page);
            Wait(page, () => Assert.Contains("Код: -5000", page.FindComponent<TransferRawInfo>().Markup));
        }

        async Task<IRenderedComponent<TransferManualPage>> ManualFor(int taskId)
        {
            // The manual page takes its transfer from local storage, so the task is fetched
            // through the repository first. A transfer carrying that task is then stored before
            // the page opens.
            Storage.ManualTransfer = new Transfer { Task = (await Repository.GetTask(taskId)).Value };
            return Open<TransferManualPage>();
        }

        [Fact]
        public async Task ManualTransferIsSavedForItsTaskWithThePin()
        {
            var page = await ManualFor(203);
            // The source record field is already filled from task 203's sender before anything is
            // typed.
            Assert.Equal("bc1qclient00000000000000000000000000205", page.Find("#trSourceRecord").GetAttribute("value"));

            Act(() => page.Find("#trOperId").Change("f3a1c0de999"));
            // A datetime-local input hands its value over with seconds.
            Act(() => page.Find("#trStamp").Change("2026-12-13T09:30:00"));
            // The green-bordered input takes the destination sum, which is checked below as
            // SumDest.
            Act(() => page.Find("input.border-success").Change("0.005"));
            Act(() => page.Find("button.btn-primary").Click());
            // Saving asks for the PIN in the transferUpdate dialog. The transfer reaches the store
            // only after the PIN is confirmed.
            EnterPin(page, "transferUpdate", Pin);

            Wait(page, () => Assert.Contains(Store.List<Transfer>(), t => t.OperationID == "f3a1c0de999"));
            var saved = Store.List<Transfer>().Single(t => t.OperationID == "f3a1c0de999");
            Assert.Equal(203, saved.TaskID);
            Assert.Equal(0.005m, saved.SumDest);
            // A manual transfer is saved as Processed.
            Assert.Equal(TransferStates.Processed, saved.State);
            // The time typed in as local time is stored so that ToLocalTime gives it back
            // unchanged.
            Assert.Equal(new DateTime(2026, 12, 13, 9, 30, 0), saved.Stamp.ToLocalTime());
        }

        [Fact]
        public async Task ManualTransferOpensForATaskWithNoSender()
        {
            var page = await ManualFor(206);
            // GetAttribute can return null for a missing value, so null and empty both count as an
            // empty sender.
            Assert.Equal("", page.Find("#trSourceRecord").GetAttribute("value") ?? "");
            // The destination record still comes from the task.
            Assert.Equal("2202 2000 0000 0208", page.Find("#trDestRecord").GetAttribute("value"));
        }

        [Fact]
        public async Task ManualTransferRefusesWrongPinEmptyIdAndShortSourceSum()
        {
            var page = await ManualFor(201);
            // The count taken before the attempts shows that none of them saved a transfer.
            var count = Store.List<Transfer>().Count;

            // A source sum of 50 is refused on the page itself: the message appears without any
            // PIN dialog.
            Act(() => page.Find("input.border-primary").Change("50"));
            Act(() => page.Find("button.btn-primary").Click());
            Assert.Contains("Сумма отправки не может быть меньше суммы получения", page.Markup);

            // With a source sum of 0 the page moves on to the PIN dialog, and the save is refused
            // for the missing operation ID.
            Act(() => page.Find("input.border-primary").Change("0"));
            Act(() => page.Find("button.btn-primary").Click());
            EnterPin(page, "transferUpdate", Pin);
            Wait(page, () => Assert.Contains("Не указан ID операции", page.Markup));

            // With an ID given but a wrong PIN, the save is refused again.
            Act(() => page.Find("#trOperId").Change("C-1"));
            Act(() => page.Find("button.btn-primary").Click());
            EnterPin(page, "transferUpdate", "0000");
            Wait(page, () => Assert.Contains("Неверный PIN", page.Markup));
            Assert.Equal(count, Store.List<Transfer>().Count);
        }

        /// <summary>The program's repository, whose manual transfer save fails as a lost connection does while Down.</summary>
        public class SaveFails : DispatchProxy
        {
            /// <summary>
            /// Inner is set after DispatchProxy.Create returns, since the proxy is built without
            /// constructor arguments. Calls that are not made to fail are passed on to it.
            /// </summary>
            public IManagerRepository Inner;
            /// <summary>
            /// Down starts true so the first save fails; the test sets it to false to let the next
            /// one through.
            /// </summary>
            public bool Down = true;

            /// <summary>
            /// While Down is true, only TransferManualCreateUpdate is intercepted. It returns a
            /// faulted task with an HttpRequestException, so the error surfaces when the call is
            /// awaited. Every other call is invoked on Inner.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args) =>
                Down && method.Name == nameof(IManagerRepository.TransferManualCreateUpdate)
                    ? Task.FromException<templates.Result<Transfer>>(new HttpRequestException("Нет связи с сервером"))
                    : method.Invoke(Inner, args);
        }

        [Fact]
        public async Task ManualTransferSaveThatThrowsShowsTheErrorAndCanBeSavedAgain()
        {
            SaveFails connection = null;
            // The concrete repository is registered so the proxy can wrap it. The later
            // IManagerRepository registration is the one resolved, in place of the one PageTest
            // added.
            Services.AddScoped<ManagerRepository>();
            Services.AddScoped<IManagerRepository>(sp =>
            {
                var repository = DispatchProxy.Create<IManagerRepository, SaveFails>();
                // The proxy derives from SaveFails and implements the interface. The cast through
                // object reaches the SaveFails part, so the test can switch Down later.
                connection = (SaveFails)(object)repository;
                connection.Inner = sp.GetRequiredService<ManagerRepository>();
                return repository;
            });
            // ManualFor resolves the repository, which runs the factory and sets connection before
            // it is used below.
            var page = await ManualFor(203);
            Act(() => page.Find("#trOperId").Change("f3a1c0de998"));
            Act(() => page.Find("input.border-success").Change("0.005"));
            Act(() => page.Find("button.btn-primary").Click());
            EnterPin(page, "transferUpdate", Pin);
            // The request's error text is shown inside the PIN dialog.
            Wait(page, () => Assert.Contains("Нет связи с сервером", page.Find("#transferUpdate").InnerHtml));

            // Once the connection is back, the same PIN dialog saves the transfer.
            connection.Down = false;
            // The same dialog is confirmed again with the right PIN, and this time the save goes
            // through.
            EnterPin(page, "transferUpdate", Pin);
            Wait(page, () => Assert.Contains(Store.List<Transfer>(), t => t.OperationID == "f3a1c0de998"));
        }

        /// <summary>
        /// Ticks the list until it shows one transfer and hides another: its own tick may go out
        /// before the filter is known (the task's, or one typed in), and land after ours.
        /// </summary>
        async Task TickUntil<T>(IRenderedComponent<T> page, string shown, string hidden) where T : class, IComponent
        {
            // Runs at most 20 ticks, 100 ms apart. The loop stops as soon as the markup meets both
            // conditions. It asserts nothing itself, so callers check the markup afterwards.
            for (var i = 0; i < 20 && !(page.Markup.Contains(shown) && !page.Markup.Contains(hidden)); i++)
            {
                await Tick(page.FindComponent<TransferList>(), page);
                await Task.Delay(100);
            }
        }

        /// <summary>What a click on a row of the list does (the table calls it off the renderer's thread).</summary>
        async Task Choose(IRenderedComponent<TransferLinkTask> page, int transferId)
        {
            // The transfer is loaded through the repository, as a row of the list would hold it.
            var transfer = (await Repository.GetTransfer(transferId)).Value;
            // SelectedLine runs through InvokeAsync, so the dialog it opens is drawn by the
            // renderer.
            await page.InvokeAsync(() => page.FindComponent<TransferList>().Instance.SelectedLine(transfer));
        }

        [Fact]
        public async Task LinkTaskPageListsMatchingTransfersAndLinksOneWithThePin()
        {
            // Task 206's page must list its matching transfer and leave out transfers of other
            // tasks.
            var page = Open<TransferLinkTask>(p => p.Add(x => x.id, "206"));
            Wait(page, () => Assert.Contains("206 статус задачи Создана", page.Markup));
            await TickUntil(page, "[R-550206]", "[C-880101]");

            Wait(page, () => Assert.Contains("[R-550206]", page.Markup));
            Assert.DoesNotContain("[C-880101]", page.Markup);
            Assert.DoesNotContain("[f3a1c0de203]", page.Markup);

            // Choosing transfer 206 opens the PIN dialog; confirming it links the transfer to task
            // 206.
            await Choose(page, 206);
            EnterPin(page, "LinkTransferPIN", Pin);
            Wait(page, () => Assert.Equal(206, StoredTransfer(206).TaskID));
        }

        [Fact]
        public async Task LinkingRefusesATransferOfAnotherTaskOrCurrency()
        {
            var page = Open<TransferLinkTask>(p => p.Add(x => x.id, "201"));
            Wait(page, () => Assert.Contains("статус задачи", page.Markup));
            await TickUntil(page, "[C-880101]", "[R-550206]");
            Wait(page, () => Assert.Contains("[C-880101]", page.Markup));

            // Transfer 201 is already bound to task 201, so choosing it shows a refusal instead of
            // a link.
            await Choose(page, 201);
            Assert.Contains("Эта операция уже привязана к задаче 201", page.Markup);

            // The API also refuses a direct link of transfer 206 to task 201, with code -16, and
            // the transfer stays unbound.
            var other = await Repository.LinkTransfer(206, 201, Pin);
            Assert.Equal(-16, other.Code);
            Assert.Null(StoredTransfer(206).TaskID);
        }

        [Fact]
        public async Task RefusedChoiceDoesNotLinkTheTransferChosenBefore()
        {
            var page = Open<TransferLinkTask>(p => p.Add(x => x.id, "201"));
            Wait(page, () => Assert.Contains("статус задачи", page.Markup));

            // A free transfer is chosen and its dialog left; then one already bound to task 201.
            await Choose(page, 202);
            await Choose(page, 201);
            Assert.Contains("Эта операция уже привязана к задаче 201", page.Markup);

            // Confirming the dialog after the refused choice ends in a failure code. Transfer 202,
            // which was chosen first, stays unbound.
            EnterPin(page, "LinkTransferPIN", Pin);
            Wait(page, () => Assert.Contains("Код:", page.Find("#LinkTransferPIN").InnerHtml));
            Assert.Null(StoredTransfer(202).TaskID);
        }

        async Task<IRenderedComponent<TaskPage>> TaskPageFor(int id)
        {
            // The id is passed as a string, as it would come from the route.
            var page = Open<TaskPage>(p => p.Add(x => x.id, id.ToString()));
            // One tick of the page's own refresh loads the task.
            await Tick(page, page);
            return page;
        }

        [Fact]
        public async Task TaskPageShowsTheTaskAndChangesItsStateWithThePin()
        {
            var page = await TaskPageFor(202);
            Assert.Contains("2202 2000 0000 0208", page.Markup);
            Assert.Contains("2202 2000 0000 0206", page.Markup);
            Assert.Contains("Сумма блокирована", page.Markup);
            Assert.Contains("Выплата клиенту", page.Markup);
            // The state editor's buttons come from a separate load, so the test waits for them.
            Wait(page, () => Assert.Contains("Отложена", page.FindComponent<TaskStateEdit>().Markup));

            // This button moves the task to Pending, as the last assertion shows; nothing changes
            // until the PIN is confirmed.
            Act(() => page.FindComponent<TaskStateEdit>().FindAll("button").First(b => b.TextContent == "Отложена").Click());
            // A wrong PIN shows an error in the Task dialog and leaves the state Enqueued.
            EnterPin(page, "Task", "0000");
            Wait(page, () => Assert.Contains("Неверный PIN", page.Find("#Task").InnerHtml));
            Assert.Equal(TransferTaskStates.Enqueued, StoredTask(202).State);

            // The dialog is still open, so the right PIN is entered in it.
            EnterPin(page, "Task", Pin);
            Wait(page, () => Assert.Equal(TransferTaskStates.Pending, StoredTask(202).State));
        }

        [Fact]
        public async Task TaskStatesMoveOnlyAlongAllowedTransitions()
        {
            // Task 204 accepts no change of state and offers no next states.
            var final = await Repository.TaskChangeState(204, TransferTaskStates.Pending, Pin);
            Assert.False(final.Success);
            Assert.Empty((await Repository.TaskGetNextStates(204)).Value);

            // Completed is an allowed step for task 201. The result carries states that include
            // FinishedPositive.
            var done = await Repository.TaskChangeState(201, TransferTaskStates.Completed, Pin);
            Assert.True(done.Success);
            Assert.Contains(TransferTaskStates.FinishedPositive, done.Value);
            Assert.Equal(TransferTaskStates.Completed, StoredTask(201).State);

            // An unknown task ID gives a failed result.
            Assert.False((await Repository.GetTask(999)).Success);
        }

        [Fact]
        public async Task TaskSumIsUnblockedAndBlockedAgain()
        {
            var page = await TaskPageFor(202);
            Act(() => page.FindAll("button").First(b => b.TextContent == "Разблокировать").Click());
            Wait(page, () => Assert.Contains("Сумма не блокирована", page.Markup));
            // TaskBlockingSum reports -2 while the sum is not blocked, and 0 once it is blocked
            // again.
            Assert.Equal(-2, (await Repository.TaskBlockingSum(202)).Code);

            Act(() => page.FindAll("button").First(b => b.TextContent == "Блокировать").Click());
            Wait(page, () => Assert.Contains("Сумма блокирована", page.Markup));
            Assert.Equal(0, (await Repository.TaskBlockingSum(202)).Code);
        }

        [Fact]
        public async Task OutgoingTaskSourceIsReplacedByAnotherManagedAccount()
        {
            var page = await TaskPageFor(202);
            // The first pencil icon changes the source and lists other managed accounts to choose
            // from.
            Act(() => page.Find("span.oi-pencil[title='Сменить счет']").Click());
            Wait(page, () => Assert.Contains("5555 4444 3333 0402", page.Markup));

            // The account with that record is picked by clicking its box and then confirmed. The
            // PIN dialog applies the change, making account 402 the source.
            Act(() => page.FindAll("div.border.rounded").First(d => d.TextContent.Contains("5555 4444 3333 0402")).Click());
            Act(() => page.FindAll("button").First(b => b.TextContent == "Изменить").Click());
            EnterPin(page, "ChangeSourceManPIN", Pin);
            Wait(page, () => Assert.Equal(402, StoredTask(202).SourceID));
        }

        [Fact]
        public async Task TaskDestIsReplacedByAnEditedAccount()
        {
            var page = await TaskPageFor(202);
            // The second pencil icon edits the destination account in a modal.
            Act(() => page.FindAll("span.oi-pencil[title='Сменить счет']")[1].Click());
            Wait(page, () => Assert.Contains("Карта RUB", page.Find(".modal.d-block").InnerHtml));

            Act(() => page.Find("input[placeholder='Номер счета']").Change("2202 2000 0000 0999"));
            Act(() => page.FindAll("button").First(b => b.TextContent == "Сохранить").Click());
            EnterPin(page, "ChangeDestPIN", Pin);

            // The edit gives the task a new account rather than changing account 206, whose record
            // stays as it was.
            Wait(page, () => Assert.NotEqual(206, StoredTask(202).DestID));
            var dest = Store.Find<PaySysAccount>(StoredTask(202).DestID.Value);
            Assert.Equal("2202 2000 0000 0999", dest.Record);
            Assert.Equal("2202 2000 0000 0206", Store.Find<PaySysAccount>(206).Record);
        }

        [Fact]
        public async Task TransferIsUnlinkedFromTheTaskWithThePin()
        {
            var page = await TaskPageFor(203);
            Assert.Contains("[f3a1c0de204]", page.Markup);

            // The second unlink icon belongs to transfer 204. After the PIN, only that transfer
            // loses its task, and transfer 203 stays linked.
            Act(() => page.FindAll("span.oi-link-broken")[1].Click());
            EnterPin(page, "UnlinkTransferPIN", Pin);
            Wait(page, () => Assert.Null(StoredTransfer(204).TaskID));
            Assert.Equal(203, StoredTransfer(203).TaskID);
        }

        [Fact]
        public async Task TaskButtonsFillCopyAndLeaveTheFeeToTheClient()
        {
            var page = await TaskPageFor(206);
            var navigation = Services.GetRequiredService<NavigationManager>();

            // This button navigates to the edit page of the task's source account.
            Act(() => page.FindAll("button").First(b => b.TextContent == "Создать").Click());
            Wait(page, () => Assert.Contains("/payaccount/", navigation.Uri));
            Assert.EndsWith($"/payaccount/{StoredTask(206).SourceID}", navigation.Uri);

            var tasks = Store.List<TransferTask>().Count;
            // Copying adds one task to the store and navigates to exchange 104.
            Act(() => page.FindAll("button").First(b => b.TextContent == "Скопировать задачу").Click());
            Wait(page, () => Assert.EndsWith("/exchange/104", navigation.Uri));
            Assert.Equal(tasks + 1, Store.List<TransferTask>().Count);

            page = await TaskPageFor(202);
            // The fee button on task 202 sets its source sum to 8950 in the store.
            Act(() => page.FindAll("button").First(b => b.TextContent == "Комиссия клиенту").Click());
            Wait(page, () => Assert.Equal(8950m, StoredTask(202).SumSource));
        }

        [Fact]
        public async Task TransferDialogSetsTheTransferStateWithThePin()
        {
            // The dialog is rendered on its own and opened with transfer 204, loaded through the
            // repository.
            var dialog = Render<TransferDialog>();
            var transfer = (await Repository.GetTransfer(204)).Value;
            await dialog.InvokeAsync(() => dialog.Instance.Open(transfer));
            Assert.Contains("Операция 204", dialog.Markup);

            // The chosen state is saved only after the PIN is confirmed in the transferSuccess
            // dialog.
            Act(() => dialog.FindAll("button").First(b => b.TextContent == "Выполнена").Click());
            EnterPin(dialog, "transferSuccess", Pin);
            Wait(dialog, () => Assert.Equal(TransferStates.Success, StoredTransfer(204).State));
        }
    }
}
