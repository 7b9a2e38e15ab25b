/*
 * Shows account limit settings in a paged table with an editor card beside it, and saves edits
 * through IManagerRepository. refresh reloads the rows using the table's own Settings;
 * OnInitialized hands it to a PageRefresh, and the table also calls it through SettingsChanged.
 * Clicking a row or "Новый" fills Selected, and the editor is drawn only while Selected is set.
 * Save and delete both go through update, which sends Selected, takes back the returned object on
 * success and then reloads the table.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using shared;
using templates;

namespace manager.client.Pages
{
    [Route("/limitsettings")]
    public class LimitSettingsPage : ComponentBase, IDisposable
    {
        /// <summary>
        /// The setting being edited, null until a row is clicked or "Новый" is pressed. When it
        /// comes from a row it is the object passed by the table's SelectedLine callback itself,
        /// not a copy, so editor changes alter that object directly.
        /// </summary>
        AccountLimitSetting? Selected { get; set; }

        [Inject] LocalStorage storage { get; set; }
        [Inject] IManagerRepository repository { get; set; }

        /// <summary>
        /// Assigned by the reference capture in renderTable during rendering; refresh reads its
        /// Settings and writes its Table, so it relies on the table having been rendered.
        /// </summary>
        Shared.TableTemplate<AccountLimitSetting> settingsTable;

        Templates.PageRefresh refresher;

        /// <summary>
        /// Номер итерации обновления
        /// </summary>
        int iteration = 0;
        public void Dispose()
        {
            // The null check keeps Dispose from throwing if refresher was never assigned.
            refresher?.Dispose();
        }

        protected override void OnInitialized()
        {
            // PageRefresh is given refresh and 3000; Dispose releases it when the page goes away.
            refresher = Templates.PageRefresh.Run(refresh, 3000);
        }
        private async Task refresh()
        {
            try
            {
                // Each call takes its own number before awaiting, so a later call can be told
                // apart from an earlier one still in flight.
                var iter = ++iteration;
                var res = await repository.LimitSettings(settingsTable.Settings);
                // A result is applied only if no newer refresh started while this one awaited.
                // Example: one call gets iter 1, then SettingsChanged starts another with iter 2;
                // when the first returns, 1 >= 2 fails and its result is dropped, so only the
                // second one's rows are shown.
                if (res.Code == 0 && iter >= iteration) // Проверяем соответствие только при успешном результате
                {
                    // Replacing Table and calling StateHasChanged redraws the page; a non-zero
                    // Code leaves the previous rows in place.
                    settingsTable.Table = res.Value;
                    StateHasChanged();
                }
            }
            catch (Exception exc)
            {
                // Repository errors and any exception from reading settingsTable end here; they
                // are only written to the console and the table keeps its last content.
                Console.WriteLine("settingsTable refresh error " + exc.Message);
            }
        }
        private async Task create()
        {
            // A fresh object with default values opens an empty editor; it is not sent anywhere
            // until Save is pressed.
            Selected = new AccountLimitSetting();
            StateHasChanged();
        }
        /// <summary>
        /// Deletion is a save with Deleted set, so it follows the same path as update, including
        /// the table reload afterwards.
        /// </summary>
        private async Task delete() { Selected.Deleted = true; await update(); }
        private async Task update()
        {
            // On a non-zero code the local edits stay in Selected so they can be retried; nothing
            // is shown to the user. Save stays disabled while the request runs.
            updating = true;
            var res = await repository.LimitSettingSet(Selected);
            updating = false;
            if (res.Code == 0)
            {
                // The object returned by the repository replaces the edited one, so the editor
                // shows what the repository returned rather than what was typed.
                Selected = res.Value;
            }
            // The table is reloaded whether the save worked or not.
            await refresh();
        }
        bool updating = false;

        private async Task OnSettingClick(ILinkedObject sett)
        {
            // The table passes its row as ILinkedObject; the cast holds because renderTable
            // registers this method as a Func<AccountLimitSetting, Task>, so only
            // AccountLimitSetting rows reach it.
            Selected = (AccountLimitSetting)sett;
            StateHasChanged();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // PageTemplate gets three parameters: the title text, an Actions fragment with the
            // "Новый" button wired to create, and the Content fragment drawn by renderContent.
            builder.OpenComponent<Templates.PageTemplate>(0);
            builder.AddComponentParameter(1, "TitleText", "Настройки лимитов счетов");
            builder.AddComponentParameter(2, "Actions", (RenderFragment)(actions =>
            {
                actions.OpenElement(3, "button");
                actions.AddAttribute(4, "class", "btn btn-primary");
                actions.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(create)));
                actions.AddMarkupContent(6, "Новый");
                actions.CloseElement();
            }));
            builder.AddComponentParameter(7, "Content", (RenderFragment)renderContent);
            builder.CloseComponent();
        }

        private void renderContent(RenderTreeBuilder content)
        {
            // Sequence numbers continue from BuildRenderTree and jump to 65 after the table
            // column, because renderTable uses 12 to 63 in between; keeping them distinct lets the
            // renderer match elements between renders.
            content.OpenElement(8, "div");
            content.AddAttribute(9, "class", "row pr-3");

            content.OpenElement(10, "div");
            content.AddAttribute(11, "class", "col-sm-10");
            renderTable(content);
            content.CloseElement();

            content.OpenElement(65, "div");
            content.AddAttribute(66, "class", "col-sm-2 card");
            content.OpenElement(67, "div");
            content.AddAttribute(68, "class", "card-body d-flex flex-column");
            // The editor card is always rendered so the layout keeps both columns; only its body
            // stays empty while nothing is selected.
            if (Selected != null)
                renderEditor(content);
            content.CloseElement();
            content.CloseElement();

            content.CloseElement();
        }

        private void renderTable(RenderTreeBuilder table)
        {
            table.OpenComponent<Shared.TableTemplate<AccountLimitSetting>>(12);
            table.AddComponentParameter(13, "Id", "LimitSettingsTable");
            table.AddComponentParameter(14, "Selectable", (bool?)true);
            // Selectable with SelectedLine makes row clicks call OnSettingClick; SettingsChanged
            // calls refresh, so whenever the table reports changed settings the rows are reloaded
            // using them.
            table.AddComponentParameter(15, "SelectedLine", new Func<AccountLimitSetting, Task>(OnSettingClick));
            table.AddComponentParameter(16, "SettingsChanged", new Func<Task>(refresh));
            table.AddComponentParameter(17, "Paged", true);
            table.AddComponentParameter(18, "PageSizes", "15,30,100");
            table.AddComponentParameter(19, "PageFrameSize", 18);
            // ID and Name can be ordered and Type filtered; Amount and the plain Период header
            // have neither.
            table.AddComponentParameter(20, "SimpleHead", (RenderFragment)(head =>
            {
                head.OpenComponent<Shared.ColumnTemplate>(21);
                head.AddComponentParameter(22, "Name", "ID");
                head.AddComponentParameter(23, "Header", "ID");
                head.AddComponentParameter(24, "Ordering", true);
                head.CloseComponent();

                head.OpenComponent<Shared.ColumnTemplate>(26);
                head.AddComponentParameter(27, "Name", "Name");
                head.AddComponentParameter(28, "Header", "Вид лимита");
                head.AddComponentParameter(29, "Ordering", true);
                head.CloseComponent();

                head.OpenComponent<Shared.ColumnTemplate>(31);
                head.AddComponentParameter(32, "Name", "Amount");
                head.AddComponentParameter(33, "Header", "Сумма");
                head.CloseComponent();

                head.OpenComponent<Shared.ColumnTemplate>(35);
                head.AddComponentParameter(36, "Name", "Type");
                head.AddComponentParameter(37, "Header", "Тип");
                head.AddComponentParameter(38, "Filtering", true);
                head.CloseComponent();

                // The period header is plain markup rather than a ColumnTemplate, so it carries no
                // Name for the table to work with.
                head.AddMarkupContent(40, "<th>Период</th>");
            }));
            table.AddComponentParameter(41, "EmptyLine", (RenderFragment)(empty =>
            {
                empty.OpenElement(42, "td");
                // colspan 5 matches the five header cells, so the Loading placeholder spans the
                // whole row.
                empty.AddAttribute(43, "colspan", "5");
                empty.OpenComponent<Shared.Loading>(44);
                empty.CloseComponent();
                empty.CloseElement();
            }));
            table.AddComponentParameter(45, "SimpleLine", (RenderFragment<AccountLimitSetting>)(sett => line =>
            {
                line.OpenElement(46, "td");
                line.AddContent(47, sett.ID);
                line.CloseElement();

                line.OpenElement(49, "td");
                line.AddContent(50, sett.Name);
                line.CloseElement();

                line.OpenElement(52, "td");
                line.AddAttribute(53, "class", "sum");
                line.AddContent(54, sett.Amount);
                line.CloseElement();

                line.OpenElement(56, "td");
                line.AddContent(57, sett.Type);
                line.CloseElement();

                line.OpenElement(59, "td");
                // The period cell joins count and period with a space: PeriodCount 3 gives "3 "
                // followed by the Period name.
                line.AddContent(60, sett.PeriodCount);
                line.AddContent(61, " ");
                line.AddContent(62, sett.Period);
                line.CloseElement();
            }));
            // The capture stores the created table instance so refresh can reach its Settings and
            // Table.
            table.AddComponentReferenceCapture(63, value => settingsTable = (Shared.TableTemplate<AccountLimitSetting>)value);
            table.CloseComponent();
        }

        private void renderEditor(RenderTreeBuilder editor)
        {
            editor.AddMarkupContent(69, "<label class=\"control-label\" for=\"selName\">Наименование</label>");
            editor.OpenElement(70, "div");
            editor.AddAttribute(71, "class", "input-group mb-1");
            editor.OpenElement(72, "input");
            editor.AddAttribute(73, "id", "selName");
            editor.AddAttribute(74, "type", "text");
            editor.AddAttribute(75, "class", "form-control");
            editor.AddAttribute(76, "placeholder", "Наименование");
            // The input is drawn from Selected.Name and written back on change;
            // SetUpdatesAttributeName marks value as updated by the browser so the renderer diffs
            // it correctly.
            editor.AddAttribute(77, "value", BindConverter.FormatValue(Selected.Name, (CultureInfo)null));
            editor.AddAttribute(78, "onchange", EventCallback.Factory.CreateBinder(this, new Action<string>(value => Selected.Name = value), Selected.Name, (CultureInfo)null));
            editor.SetUpdatesAttributeName("value");
            editor.CloseElement();
            editor.CloseElement();

            editor.AddMarkupContent(80, "<label class=\"control-label\" for=\"selAmount\">Сумма</label>");
            editor.OpenElement(81, "div");
            editor.AddAttribute(82, "class", "input-group mb-1");
            editor.OpenElement(83, "input");
            editor.AddAttribute(84, "id", "selAmount");
            editor.AddAttribute(85, "type", "number");
            editor.AddAttribute(86, "class", "form-control");
            editor.AddAttribute(87, "placeholder", "Сумма");
            // Amount and PeriodCount format and parse with InvariantCulture, so a number input's
            // value such as 1.5 is read as 1.5 whatever the current culture; the text and select
            // fields pass a null culture.
            editor.AddAttribute(88, "value", BindConverter.FormatValue(Selected.Amount, CultureInfo.InvariantCulture));
            editor.AddAttribute(89, "onchange", EventCallback.Factory.CreateBinder(this, new Action<decimal>(value => Selected.Amount = value), Selected.Amount, CultureInfo.InvariantCulture));
            editor.SetUpdatesAttributeName("value");
            editor.CloseElement();
            editor.CloseElement();

            editor.AddMarkupContent(91, "<label class=\"control-label\" for=\"accountLimitType\">Тип</label>");
            editor.OpenElement(92, "div");
            editor.AddAttribute(93, "class", "input-group mb-1");
            editor.OpenElement(94, "select");
            editor.AddAttribute(95, "class", "form-control");
            editor.AddAttribute(96, "id", "accountLimitType");
            editor.AddAttribute(97, "value", BindConverter.FormatValue<LimitTypes>(Selected.Type, (CultureInfo)null));
            editor.AddAttribute(98, "onchange", EventCallback.Factory.CreateBinder<LimitTypes>(this, new Action<LimitTypes>(value => Selected.Type = value), Selected.Type, (CultureInfo)null));
            editor.SetUpdatesAttributeName("value");
            // Options come from every value of LimitTypes, each shown and submitted as its name,
            // which the enum binder on the select converts back to LimitTypes.
            foreach (var c in Enum.GetValues(typeof(LimitTypes)))
            {
                editor.OpenElement(99, "option");
                editor.AddAttribute(100, "value", c);
                editor.AddContent(101, c.ToString());
                editor.CloseElement();
            }
            editor.CloseElement();
            editor.CloseElement();

            editor.AddMarkupContent(103, "<label class=\"control-label\" for=\"accountLimitTimePeriod\">Период</label>");
            editor.OpenElement(104, "div");
            editor.AddAttribute(105, "class", "input-group mb-1");
            editor.OpenElement(106, "select");
            editor.AddAttribute(107, "class", "form-control");
            editor.AddAttribute(108, "id", "accountLimitTimePeriod");
            editor.AddAttribute(109, "value", BindConverter.FormatValue<TimePeriods>(Selected.Period, (CultureInfo)null));
            editor.AddAttribute(110, "onchange", EventCallback.Factory.CreateBinder<TimePeriods>(this, new Action<TimePeriods>(value => Selected.Period = value), Selected.Period, (CultureInfo)null));
            editor.SetUpdatesAttributeName("value");
            // Same pattern as the Тип select above, for TimePeriods.
            foreach (var i in Enum.GetValues(typeof(TimePeriods)))
            {
                editor.OpenElement(111, "option");
                editor.AddAttribute(112, "value", i);
                editor.AddContent(113, i.ToString());
                editor.CloseElement();
            }
            editor.CloseElement();
            editor.CloseElement();

            editor.AddMarkupContent(115, "<label class=\"control-label\" for=\"selPeriodCount\">Периодов</label>");
            editor.OpenElement(116, "div");
            editor.AddAttribute(117, "class", "input-group mb-1");
            editor.OpenElement(118, "input");
            editor.AddAttribute(119, "id", "selPeriodCount");
            editor.AddAttribute(120, "type", "number");
            editor.AddAttribute(121, "class", "form-control");
            editor.AddAttribute(122, "placeholder", "Периодов");
            // PeriodCount is a long; it binds like Amount, with invariant culture.
            editor.AddAttribute(123, "value", BindConverter.FormatValue(Selected.PeriodCount, CultureInfo.InvariantCulture));
            editor.AddAttribute(124, "onchange", EventCallback.Factory.CreateBinder(this, new Action<long>(value => Selected.PeriodCount = value), Selected.PeriodCount, CultureInfo.InvariantCulture));
            editor.SetUpdatesAttributeName("value");
            editor.CloseElement();
            editor.CloseElement();

            editor.OpenElement(126, "div");
            editor.AddAttribute(127, "class", "text-right");
            editor.OpenElement(128, "button");
            editor.AddAttribute(129, "class", "btn btn-danger");
            // Удалить sets Deleted on Selected and saves it through update.
            editor.AddAttribute(130, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(delete)));
            editor.AddMarkupContent(131, "Удалить");
            editor.CloseElement();
            editor.OpenElement(133, "button");
            editor.AddAttribute(134, "class", "btn btn-primary");
            // update sets updating while a save is in progress, so the button is disabled then.
            editor.AddAttribute(135, "disabled", updating);
            editor.AddAttribute(136, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(update)));
            editor.AddMarkupContent(137, "Сохранить");
            editor.CloseElement();
            editor.CloseElement();
        }
    }
}
