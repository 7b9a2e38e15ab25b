/*
 * Shows a paged, sortable and filterable table of transfers through TableTemplate, keeping the
 * table's state in LocalStorage via GetStore and SetStore. OnInitialized starts a PageRefresh that
 * calls refresh periodically, and the table also calls refresh when its settings change. refresh
 * loads the currency list once, then requests the page matching transfersTable.Settings and puts
 * the result into transfersTable.Table. A clicked row is forwarded to the parent's SelectedLine
 * handler, and Dispose stops the periodic refresh.
 */
#pragma warning disable 1591

using manager.client.Templates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using QueryDesignerCore;
using shared;
using shared.PFST;
using templates;

namespace manager.client.Shared
{
    /// <summary>
    /// Таблица трансферов
    /// </summary>
    public partial class TransferList : ComponentBase, IDisposable
    {
        // Обработчик выбора транзакции
        [Parameter]
        public Func<Transfer, Task> SelectedLine { get; set; }

        // Ссылка на таблицу трансферов
        private TableTemplate<Transfer> transfersTable { get; set; }

        // Выбранная строка
        public Transfer Selected { get; set; }

        // Обновление данных по таймеру
        private PageRefresh refresher;

        // Фильтр поиска
        [Parameter]
        public TreeFilter TreeFilter { get; set; }
        // Список валют
        private List<Currency> currencies;

        // Локальное хранилище
        [Inject]
        private LocalStorage storage { get; set; }
        // Ссылка на репозиторий
        [Inject]
        IManagerRepository repository { get; set; }

        // Разметка таблицы
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing is rendered until LocalStorage has settings, so transfersTable stays null. A
            // refresh in that state throws at transfersTable.Settings, and the exception is caught
            // and logged there.
            if (storage?.Settings == null)
                return;

            builder.OpenComponent<TableTemplate<Transfer>>(0);
            builder.AddComponentParameter(1, "Id", "TransfersTable");
            // The table reads and writes its paging, ordering and filter state through
            // storage.Transfers, so that state is kept in local storage.
            builder.AddComponentParameter(2, "GetStore", new Func<PFSTTable<Transfer>>(GetTransfers));
            builder.AddComponentParameter(3, "SetStore", new Action<PFSTTable<Transfer>>(SetTransfers));
            builder.AddComponentParameter(4, "TreeFilter", TreeFilter);
            builder.AddComponentParameter(5, "SelectedLine", new Func<Transfer, Task>(select));
            // Rows are selectable only when the parent supplied a SelectedLine handler.
            builder.AddComponentParameter(6, "Selectable", SelectedLine != null);
            // A settings change runs refresh at once instead of waiting for the next timer tick.
            builder.AddComponentParameter(7, "SettingsChanged", new Func<Task>(refresh));
            builder.AddComponentParameter(8, "Paged", true);
            builder.AddComponentParameter(9, "PageSizes", "15,30,100");
            builder.AddComponentParameter(10, "PageFrameSize", 15);

            // Заголовок таблицы
            builder.AddAttribute(11, "SimpleHead", (RenderFragment)(b =>
            {
                b.OpenComponent<ColumnTemplate>(12);
                // Each Name is a path on Transfer, such as OperationID here or Source.Record
                // below, used for the column's ordering and filtering.
                b.AddComponentParameter(13, "Name", "OperationID");
                b.AddComponentParameter(14, "Ordering", true);
                b.AddComponentParameter(15, "Header", "ID");
                b.AddComponentParameter(16, "Filtering", true);
                b.AddComponentParameter(17, "FilterType", FilterTypes.Text);
                b.CloseComponent();
                b.AddMarkupContent(18, "\n            ");

                b.OpenComponent<ColumnTemplate>(19);
                b.AddComponentParameter(20, "Name", "Stamp");
                b.AddComponentParameter(21, "Header", "Время");
                b.AddComponentParameter(22, "Ordering", true);
                // Stamp is the only column given a Direction, set to descending.
                b.AddComponentParameter(23, "Direction", OrderDirection.Descending);
                b.AddComponentParameter(24, "Filtering", true);
                b.AddComponentParameter(25, "FilterType", FilterTypes.Range);
                b.CloseComponent();
                b.AddMarkupContent(26, "\n            ");

                b.OpenComponent<ColumnCurrencies>(27);
                b.AddComponentParameter(28, "Name", "CurrencyID");
                b.AddComponentParameter(29, "Header", "Валюта");
                b.AddComponentParameter(30, "Ordering", true);
                // currencies is null until refresh first loads a non-empty list.
                b.AddComponentParameter(31, "Currencies", currencies);
                b.AddComponentParameter(32, "Filtering", true);
                b.CloseComponent();
                b.AddMarkupContent(33, "\n            ");

                b.OpenComponent<ColumnTemplate>(34);
                b.AddComponentParameter(35, "Name", "Source.Record");
                b.AddComponentParameter(36, "Header", "Источник");
                b.AddComponentParameter(37, "Filtering", true);
                b.AddComponentParameter(38, "FilterType", FilterTypes.Text);
                b.CloseComponent();
                b.AddMarkupContent(39, "\n            ");

                // Сумма is a plain header cell with no ColumnTemplate, so it has neither ordering
                // nor filtering.
                b.AddMarkupContent(40, "<th>Сумма</th>\n            ");

                b.OpenComponent<ColumnTemplate>(41);
                b.AddComponentParameter(42, "Name", "Dest.Record");
                b.AddComponentParameter(43, "Header", "Получатель");
                b.AddComponentParameter(44, "Filtering", true);
                b.AddComponentParameter(45, "FilterType", FilterTypes.Text);
                b.CloseComponent();
                b.AddMarkupContent(46, "\n            ");

                b.OpenComponent<ColumnTransferState>(47);
                b.AddComponentParameter(48, "Name", "State");
                b.AddComponentParameter(49, "Header", "Статус");
                b.AddComponentParameter(50, "Filtering", true);
                b.CloseComponent();
                b.AddMarkupContent(51, "\n            ");

                b.OpenComponent<ColumnTemplate>(52);
                b.AddComponentParameter(53, "Name", "TaskID");
                b.AddComponentParameter(54, "Header", "Задача");
                b.AddComponentParameter(55, "Ordering", true);
                b.AddComponentParameter(56, "Filtering", true);
                b.AddComponentParameter(57, "FilterType", FilterTypes.Range);
                b.CloseComponent();
            }));

            // Пустая таблица
            builder.AddAttribute(58, "EmptyLine", (RenderFragment)(b =>
            {
                b.OpenElement(59, "td");
                // colspan 8 matches the eight header columns, so Loading spans the whole row.
                b.AddAttribute(60, "colspan", "8");
                b.OpenComponent<Loading>(61);
                b.CloseComponent();
                b.CloseElement();
            }));

            // Строка таблицы
            builder.AddAttribute(62, "SimpleLine", (RenderFragment<Transfer>)(transfer => b =>
            {
                b.OpenElement(63, "td");
                // The operation ID is shown in square brackets as a link built from transfer.Link.
                b.AddContent(64, ObjectLinkExt.HLink(transfer.Link, "[" + transfer.OperationID + "]"));
                b.CloseElement();
                b.AddMarkupContent(65, "\n            ");

                b.OpenElement(66, "td");
                // The timestamp is shown in the dd-MM-yyyy HH:mm:ss format, for example 05-03-2024
                // 14:07:09.
                b.AddContent(67, XDateTime.View(transfer.Stamp, "dd-MM-yyyy HH:mm:ss"));
                b.CloseElement();
                b.AddMarkupContent(68, "\n            ");

                b.OpenElement(69, "td");
                // transfer.Currency is dereferenced without a null check, unlike Source and Dest.
                b.AddContent(70, transfer.Currency.AdminName);
                b.CloseElement();
                b.AddMarkupContent(71, "\n            ");

                b.OpenElement(72, "td");
                if (transfer.Source != null)
                    b.AddContent(73, ObjectLinkExt.HLink(transfer.Source.Link, "[" + XString.Left(transfer.Source.Record, 50, "") + "]"));
                b.CloseElement();
                b.AddMarkupContent(74, "\n            ");

                b.OpenElement(75, "td");
                b.AddAttribute(76, "class", "sum");
                // SumDest is shown when it is positive, otherwise SumSource. For example, SumDest
                // 0 and SumSource 250 shows 250, and a negative SumDest also falls back to
                // SumSource.
                b.AddContent(77, storage.ShowSum(transfer.SumDest > 0 ? transfer.SumDest : transfer.SumSource, transfer.Currency, MoneyFormatVariants.Pay, false));
                b.CloseElement();
                b.AddMarkupContent(78, "\n            ");

                b.OpenElement(79, "td");
                if (transfer.Dest != null)
                    b.AddContent(80, ObjectLinkExt.HLink(transfer.Dest.Link, "[" + XString.Left(transfer.Dest.Record, 50, "") + "]"));
                b.CloseElement();
                b.AddMarkupContent(81, "\n            ");

                b.OpenElement(82, "td");
                b.AddContent(83, transfer.State);
                b.CloseElement();
                b.AddMarkupContent(84, "\n            ");

                b.OpenElement(85, "td");
                // A task link is added only when TaskID has a value; its text argument is null.
                if (transfer.TaskID.HasValue)
                    b.AddContent(86, ObjectLinkExt.HLink(new ObjectLink(ObjectLinkTypes.Task, transfer.TaskID.ToString()), null));
                b.CloseElement();
            }));

            // refresh uses this reference to read Settings and to write Table.
            builder.AddComponentReferenceCapture(87, value => transfersTable = (TableTemplate<Transfer>)value);
            builder.CloseComponent();
        }

        // Сброс обновлятора
        public void Dispose()
        {
            // refresher is still null if the component is disposed before OnInitialized, hence the
            // ?. operator.
            refresher?.Dispose();
        }

        // Заполнение первоначальное
        protected override void OnInitialized()
        {
            // The timer is started with refresh and 5000 as its interval argument.
            refresher = PageRefresh.Run(refresh, 5000);
        }

        // ОБНОВЛЕНИЕ
        private async Task refresh()
        {
            try
            {
                // Currencies are fetched until a non-empty list arrives. A null or empty result
                // returns before any transfers are requested, so the next refresh tries again.
                if (currencies == null)
                {
                    var allCurrencies = await repository.GetCurrencies();

                    if (allCurrencies?.Count > 0)
                        currencies = allCurrencies;
                    else
                        return;
                }

                // The request carries the table's current settings, so the server returns the page
                // and the ordering and filters in effect.
                var transfers = await repository.GetTransfers(transfersTable.Settings);

                // Only Code 0 replaces the rows; any other code keeps the previously shown data.
                if (transfers.Code == 0)
                    transfersTable.Table = transfers.Value;
            }
            catch (Exception e)
            {
                // Errors are only written to the console; nothing is shown in the table.
                Console.WriteLine($"Transfers refresh error {e.Message}");
            }
        }

        // Сохранение настроек таблицы
        public void SetTransfers(PFSTTable<Transfer> transfers)
        {
            // Called by TableTemplate through SetStore to persist its state.
            storage.Transfers = transfers;
        }

        // Получение настроек таблицы
        public PFSTTable<Transfer> GetTransfers()
        {
            // Called by TableTemplate through GetStore to restore its state.
            return storage.Transfers;
        }

        // Выбор одной транзакции
        private async Task select(Transfer transfer)
        {
            // Without a handler, the null-coalescing operator substitutes Task.CompletedTask, so
            // selecting a row does nothing.
            await (SelectedLine?.Invoke(transfer) ?? Task.CompletedTask);
        }
    }
}
