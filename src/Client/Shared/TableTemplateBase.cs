using Microsoft.AspNetCore.Components;
using QueryDesignerCore;
using shared;
using shared.PFST;
using System.Threading.Tasks;


namespace manager.client.Shared
{
    //Параметризуемый базовый класс для всех PFS компонентов представления. 
    public class TableTemplateBase<T> : LayoutComponentBase, ITableTemplate
    {
        //Внешняя функция для установки хранилища состояния
        [Parameter]
        public Action<PFSTTable<T>> SetStore { get; set; }
        //Внешняя функция для получения хранилища состояния
        [Parameter]
        public Func<PFSTTable<T>> GetStore { get; set; }

        //Фрагмент для установки шапки
        [Parameter]
        public RenderFragment Head { get; set; }
        //Фрагмент для установки простой шапки
        [Parameter]
        public RenderFragment SimpleHead { get; set; }
        //Фрагмент для установки строки
        [Parameter]
        public RenderFragment<T> Line { get; set; }
        //Фрагмент для установки пустой строки
        [Parameter]
        public RenderFragment EmptyLine { get; set; }
        //Фрагмент для установки простой строки
        [Parameter]
        public RenderFragment<T> SimpleLine { get; set; }
        //Фрагмент для установки строки действий
        [Parameter]
        public RenderFragment Actions { get; set; }
        //Флаг возможности выбора строки, задаваемый извне
        [Parameter]
        public bool? Selectable { get; set; }
        //Внешняя функция, вызываемая при клике на строке
        [Parameter]
        public Func<T, Task> SelectedLine { get; set; }
        //Функция вызываемая при изменении состояния компонента
        [Parameter]
        public Func<Task> SettingsChanged { get; set; }
        //Идентификатор компонента
        [Parameter]
        public string Id { get; set; }
        //Число записей по умолчанию
        [Parameter]
        public int PageSize { get; set; } = 10;
        //Размер фрейма (число отображаемых ссылок на страницы)
        [Parameter]
        public int PageFrameSize { get; set; } = 10;
        //Флаг использования сортировки нескольких колонок одновременно
        [Parameter]
        public bool MultiOrderEnabled { get; set; } = false;
        //Флаг постраничности, если false, то число записей не ограничено, единственная первая страница
        [Parameter]
        public bool Paged { get; set; }
        //Параметры отображения компонента
        [Parameter]
        public Dictionary<string, string> Parameters { get; set; }
        /// <summary>
        /// Comma-separated list of page sizes offered to the user; every item must parse as an int
        /// or OnParametersSet throws. When set, a stored page size not in the list is replaced by
        /// its first item.
        /// </summary>
        [Parameter]
        public string PageSizes { get; set; }
        //Дерево фильтра
        [Parameter]
        public TreeFilter TreeFilter { get; set; }
        //Класс компонента
        [Parameter]
        public string Class { get; set; }

        //Внедрение сервиса локального хранилища состояния приложения
        [Inject]
        protected LocalStorage storage { get; set; }

        //Таблица
        protected PFSTTable<T> table { get; set; }

        /// <summary>
        /// Filled in OnParametersSet; holds at least the current page size when PageSizes is empty.
        /// </summary>
        protected List<int> pageSizes;
        protected int pageFrameNum;
        //Выбранный размер страницы
        protected int selectedPageSize { get => (Settings?.PageSize == null || Settings.PageSize == 0) ? PageSize : Settings.PageSize; set { if (Settings != null && Settings.PageSize != value) { Settings.PageSize = value; Settings.PageNumber = 0; SettingsChanged?.Invoke(); } } }
        //Номера страниц для навигации
        protected List<int> pages;


        //Флаг возможности выбора строки
        public bool IsSelectable { get => Selectable.HasValue ? Selectable.Value : SelectedLine != null; }
        //Идентификатор строки
        public string SelectedID { get; set; }
        //Таблица
        public PFSTTable<T> Table
        {
            get => table;
            set
            {
                if (value == null) return;
                // The incoming table takes over the current settings, so paging, ordering and
                // filters chosen on the client survive a reload of data.
                value.Settings = table.Settings;
                table = value;

                // The stored table is written before the page list is rebuilt, so a reopened view
                // gets the same state.
                setStore(value);
                pages = new List<int>();
                // Pages of the current frame, 1-based. With PageFrameSize 10 and PageNumber 23
                // this gives 21..30, cut to table.Pages if fewer.
                for (int i = Settings.PageNumber - (Settings.PageNumber % PageFrameSize) + 1;
                    i <= Math.Min(table.Pages, ((Settings.PageNumber / PageFrameSize) + 1) * PageFrameSize); i++) pages.Add(i);

                // Column filter values are applied off the render call, and the redraw follows
                // only after every column has its values.
                if (table.FilterValues != null && table.FilterValues.Count > 0)
                    Task.Factory.StartNew(() =>
                    {
                        // Throws if the table returns filter values for a column that has not been
                        // added through AddColumn.
                        foreach (var fv in table.FilterValues) Columns[fv.Key].SetFilterValues(fv.Value);
                        StateHasChanged();
                    });
                else
                    StateHasChanged();
            }
        }
        //Колонки таблицы
        public Dictionary<string, IColumnTemplate> Columns { get; set; } = new Dictionary<string, IColumnTemplate>();

        /// <summary>
        /// Parameters are not assigned yet when the constructor runs, so PageSize, Paged and
        /// Parameters here hold their defaults; OnParametersSet copies the real values in.
        /// </summary>
        public TableTemplateBase()
        {
            Columns = new Dictionary<string, IColumnTemplate>();
            table = new PFSTTable<T>()
            {
                Settings = new PFSTSettings()
                {
                    Columns = new Dictionary<string, PFSTColumn>(),
                    PageSize = PageSize,
                    MultiOrder = MultiOrderEnabled,
                    PageNumber = 0,
                    Parameters = Parameters,
                    Paged = Paged
                }
            };
        }

        //Обработчик клика строки
        protected void OnLineClick(T line)
        {
            if (IsSelectable)
            {
                // Rows of a selectable table must implement ILinkedObject, otherwise this cast
                // yields null and the access throws.
                SelectedID = (line as ILinkedObject).StringID;
                if (SelectedLine != null)
                    Task.Factory.StartNew(() => SelectedLine?.Invoke(line));
            }
        }

        //Добавление колонки
        public PFSTColumn AddColumn(IColumnTemplate column)
        {
            // Columns are keyed by FullName; a second column with the same name replaces the
            // first.
            Columns[column.Data.FullName] = column;
            // If saved settings already hold this column, they are returned so the column takes
            // the saved state; null means it was new.
            if (table.Settings.Columns.ContainsKey(column.Data.FullName))
                return table.Settings.Columns[column.Data.FullName];
            else
                table.Settings.Columns[column.Data.FullName] = column.Data;
            return null;
        }
        //Подписка на событие изменения фильтра колонки
        public async Task FilterChanged(IColumnTemplate column)
        {
            if (SettingsChanged != null)
                await SettingsChanged();
        }
        //Подписка на событие изменения сортировки колонки
        public async Task OrderChanged(IColumnTemplate column)
        {
            // Without multi-column ordering, the other ordered columns are reset so only the
            // changed column sorts.
            if (table?.Settings?.MultiOrder == false)
            {
                if (table?.Settings?.Columns != null)
                {
                    foreach (var cd in table.Settings.Columns)
                        if (column.Data.FullName != cd.Key && cd.Value.Ordering)
                            cd.Value.Direction = OrderDirection.None;
                    StateHasChanged();
                }
            }
            // Without a SettingsChanged handler there is nothing to reload.
            if (SettingsChanged != null)
                await SettingsChanged();
        }
        //Обработчик события изменения параметров отображения.
        //Проводит первичную инициализацию до отображения таблицы.
        protected override void OnParametersSet()
        {
            // A saved table wins over the parameters; the parameters are copied into the settings
            // only when nothing was saved.
            var t = getStore();
            if (t != null && t.Settings != null)
            {
                try
                {
                    table = t;
                }
                catch (Exception e)
                {
                    Console.WriteLine("OnParametersSet " + e.Message + " " + e.StackTrace);
                }
            }
            else if (Settings != null)
            {
                Settings.PageSize = PageSize;
                Settings.Paged = Paged;
                Settings.MultiOrder = MultiOrderEnabled;
                Settings.Parameters = Parameters;
            }
            // The page's fixed filter always comes from the parameter: a saved table may have been
            // stored by another page showing the same list (e.g. all transfers and those of a task).
            if (Settings != null)
                Settings.TreeFilter = TreeFilter;

            if (!string.IsNullOrWhiteSpace(PageSizes))
            {
                var items = PageSizes.Split(',');
                if (items.Length > 0)
                {
                    pageSizes = new List<int>();
                    foreach (var item in items)
                        pageSizes.Add(int.Parse(item));
                }
            }
            // With no PageSizes given, the list holds only the current page size.
            if (pageSizes == null)
                pageSizes = new List<int>() { Settings.PageSize};
            if (!pageSizes.Contains(Settings.PageSize))
                Settings.PageSize = pageSizes[0];
        }

        //Системные настройки таблицы
        public PFSTSettings Settings
        {
            get { return (table?.Settings); }
            set { if (table != null) table.Settings = value; }
        }
        //Тип данных
        public Type Type
        {
            get { return typeof(T); }
        }

        protected void selectPage(int pageNum)
        {
            // The page buttons show 1-based numbers, while Settings.PageNumber is 0-based.
            Settings.PageNumber = pageNum - 1;
            SettingsChanged?.Invoke();
        }

        protected void prevPageFrame()
        {
            // Goes to the first page of the previous frame, never below 0. With frame 10 and page
            // 23 this gives 10.
            Settings.PageNumber = Math.Max(0, (Settings.PageNumber / PageFrameSize - 1) * PageFrameSize);
            SettingsChanged?.Invoke();
        }
        protected void nextPageFrame()
        {
            // Goes to the first page of the next frame, capped at the last page (table.Pages - 1,
            // 0-based). With frame 10 and page 23 this gives 30.
            Settings.PageNumber = Math.Min(table.Pages - 1, (Settings.PageNumber / PageFrameSize + 1) * PageFrameSize);
            SettingsChanged?.Invoke();
        }

        //Запись хранилища состояния
        protected void setStore(PFSTTable<T> table)
        {
            // An outer store replaces the local storage fully; the local storage needs a non-blank
            // Id.
            if (SetStore != null)
            {
                SetStore(table);
                return;
            }

            if (storage != null && !string.IsNullOrWhiteSpace(Id))
                storage.Lists[Id] = table;
        }

        //Чтение хранилища состояния
        protected PFSTTable<T> getStore()
        {
            if (GetStore != null)
                return GetStore();

            if (!string.IsNullOrWhiteSpace(Id))
                if (storage?.Lists?.ContainsKey(Id) == true)
                    return (PFSTTable<T>)storage.Lists[Id];
            return null;
        }
    }
}
